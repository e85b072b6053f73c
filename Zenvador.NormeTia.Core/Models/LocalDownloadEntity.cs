using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a DownloadEntity row. ItemType is an int here (the PkId of the tile service), a string in the twin.
    /// </summary>
    public class LocalDownloadEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string FileName { get; set; }
        public string FileDescription { get; set; }
        public string Blob { get; set; }
        public string URL { get; set; }
        public int ItemType { get; set; }
        public string ItemSubType { get; set; }
        public string TileServiceEntity_Id { get; set; }
        public string TrailEntity_Id { get; set; }
        public int DisplayOrder { get; set; }
        public int FileSize { get; set; }
    }
}
