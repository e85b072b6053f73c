using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Sync progress of one backend table. New rows are saved without a key, so PkId is a nullable
    /// AutoIncrement key: SQLite numbers each table's row and the key is copied back into the
    /// object for the later updates.
    /// </summary>
    public class LocalSyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string TableName { get; set; }
        public DateTimeOffset FirstRequestDate { get; set; }
        public DateTimeOffset LastRequestDate { get; set; }
        public DateTimeOffset CurrentFirstRequestDate { get; set; }
        public DateTimeOffset CurrentLastRequestDate { get; set; }
        public int CurrentPkId { get; set; }
        public int CurrentOutstandingRecords { get; set; }
        public bool IsRequesting { get; set; }
        public DateTimeOffset? LastUpdatedAt { get; set; }
    }
}
