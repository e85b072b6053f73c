/*
 * Local SQLite row for a trail comment. It ties the message to an entity through its type,
 * optional id and coordinates, and records the author's names, trail name, deleted flag and
 * timestamps.
 */
using System;
using SQLite;

using static Zenvador.NormeTia.Core.Helpers.Constants;

namespace Zenvador.NormeTia.Core.Models
{
    public class LocalTrailUserCommentEntity
    {
        /// <summary>
        /// The key is set by the caller and is not generated by SQLite.
        /// </summary>
        [PrimaryKey]
        public int PkId { get; set; }
        public string CommentMessage { get; set; }
        /// <summary>
        /// EntityType comes from Helpers.Constants and is stored by sqlite-net as that enum's
        /// underlying value.
        /// </summary>
        public EntityType EntityType { get; set; }
        /// <summary>
        /// EntityId is nullable, so a comment can have a type and coordinates with no id.
        /// </summary>
        public long? EntityId { get; set; }
        public double EntityLatitude { get; set; }
        public double EntityLongitude { get; set; }

        public string A_Name { get; set; }

        public string A_GivenName { get; set; }

        public string A_FamilyName { get; set; }
        public string A_TrailName { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ClientCreatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
