/*
 * Row shape for a campsite in the local SQLite store. sqlite-net maps each public property to a
 * column. PkId is a plain primary key with no AutoIncrement, so the saved object supplies it.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a DOC campsite record; AssetId is the DOC asset id that LocalPOIEntity.AssetId points to.
    /// </summary>
    public class LocalDocCampsiteEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        /// <summary>
        /// UpdatedAt is nullable but CreatedAt is not. DateTimeOffset keeps the offset together
        /// with the time.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Introduction { get; set; }
        public string LocationString { get; set; }
        /// <summary>
        /// Category, facilities, dog rules, status and activities are stored as free text, not as
        /// enums.
        /// </summary>
        public string CampsiteCategory { get; set; }
        public string Facilities { get; set; }
        public string DogsAllowed { get; set; }
        public string Status { get; set; }
        public string Place { get; set; }
        public string Region { get; set; }
        public int NumberOfPoweredSites { get; set; }
        public int NumberOfUnpoweredSites { get; set; }
        public string Activities { get; set; }
        public string Landscape { get; set; }
    }
}
