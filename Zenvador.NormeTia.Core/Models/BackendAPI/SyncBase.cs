/*
 * Base class for the synced entities: an integer primary key for sqlite-net, plus creation and
 * update times with who made each change.
 */
using SQLite;
using System;

namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    public class SyncBase
    {
        [PrimaryKey]
        public int PkId { get; set; } = 0;
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string UpdatedBy { get; set; }
    }
}
