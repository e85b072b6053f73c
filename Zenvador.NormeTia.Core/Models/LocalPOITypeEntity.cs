using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a POITypeEntity row; the key comes from the server.
    /// </summary>
    public class LocalPOITypeEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public bool Active { get; set; }
    }
}
