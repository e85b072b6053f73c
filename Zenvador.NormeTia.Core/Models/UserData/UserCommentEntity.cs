/*
 * Comment from a user, stored in SQLite with an email address, a Status, a Processsed flag and the
 * device and user fields; SyncUserCommentData wraps lists of these.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models.UserData
{
    public class UserCommentEntity
    {
        /// <summary>
        /// Nullable and auto-incremented, so SQLite supplies the key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string EmailAddress { get; set; }
        public string CommentMessage { get; set; }
        public bool Processsed { get; set; }

        public string Status { get; set; }
        public string L_Loc { get; set; }
        public DateTime? L_DT { get; set; }
        public string U_Id { get; set; }
        public string DevicePlatform { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
