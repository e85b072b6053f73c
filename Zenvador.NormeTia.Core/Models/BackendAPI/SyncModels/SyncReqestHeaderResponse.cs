using System;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncReqestHeaderResponse
    {
        /// <summary>
        /// The DateTime when requestsd were issued
        /// </summary>
        public DateTimeOffset SyncRequestDate { get; set; }
        /// <summary>
        /// A list of entity relating to SyncRequestTable
        /// </summary>
        public List<SyncReqestHeaderResponseTable> SyncReqestHeaderResponseTables { get; set; }

        /// <summary>
        /// Defaults to false when the response omits this key.
        /// </summary>
        public bool KillSyncs { get; set; }

        /// <summary>
        /// Starts empty, so a response with no tables still gives a non-null list.
        /// </summary>
        public SyncReqestHeaderResponse()
        {
            SyncReqestHeaderResponseTables = new List<SyncReqestHeaderResponseTable>();

        }
    }
}
