using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a TileServiceEntity row. Its PkId is what LocalDownloadEntity.ItemType refers to.
    /// </summary>
    public class LocalTileServiceEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string TileCode { get; set; }
        public string TileServiceName { get; set; }
        public string TileServiceDescription { get; set; }
        public string URLPath { get; set; }
        public bool OfflineSupport { get; set; }
    }
}
