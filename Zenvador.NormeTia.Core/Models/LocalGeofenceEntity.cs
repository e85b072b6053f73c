/*
 * Row shape for a geofence in local SQLite, holding only the key and the audit fields. PkId is
 * supplied by the saved object, not auto-numbered.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a GeofenceEntity row.
    /// </summary>
    public class LocalGeofenceEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
