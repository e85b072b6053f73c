/*
 * Request for one page of a table sync: table name, starting primary key, an updated-at window,
 * page size and version values, where AppVersion may be null.
 */
using System;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncReqestData
    {
        public string TableName { get; set; }

        public int MinPkId { get; set; }

        public DateTimeOffset MinUpdateAtDate { get; set; }

        public DateTimeOffset MaxUpdateAtDate { get; set; }

        public int PageSize { get; set; }

        public int MapVersion { get; set; }

        public string CurrentVersion { get; set; }

        public double? AppVersion { get; set; }
    }
}
