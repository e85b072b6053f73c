/*
 * Trail comment recorded on the device. It stores the comment target, the author's names and
 * email, device and version fields, a Status and a Processsed flag; SyncTrailUserCommentData wraps
 * lists of these for syncing.
 */
using System;
using SQLite;
using static Zenvador.NormeTia.Core.Helpers.Constants;

namespace Zenvador.NormeTia.Core.Models.UserData
{
    public class TrailUserCommentEntity
    {
        /// <summary>
        /// A nullable int with [PrimaryKey, AutoIncrement] lets SQLite assign the key on insert, so
        /// a new record can leave PkId null.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string CommentMessage { get; set; }       
        public EntityType EntityType { get; set; }
        public long? EntityId { get; set; }
        public double EntityLatitude { get; set; }
        public double EntityLongitude { get; set; }

        /// <summary>
        /// L_Loc, L_DT and U_Id repeat the fields of the same names in SyncReqestHeader.
        /// </summary>
        public string L_Loc { get; set; }
        public DateTime? L_DT { get; set; }
        public string U_Id { get; set; }
        public string A_U_Id { get; set; }

        public string A_Name { get; set; }

        public string A_GivenName { get; set; }

        public string A_FamilyName { get; set; }
        public string A_TrailName { get; set; }
        public string A_EmailAddress { get; set; }
        public string DevicePlatform { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// The flag's name keeps its triple "s", and it has to match exactly wherever the column is
        /// queried.
        /// </summary>
        public bool Processsed { get; set; }
        public int MapVersion { get; set; }
        public string CurrentVersion { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
