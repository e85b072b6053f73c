/*
 * Header sent with a sync request. It carries the map and app versions, the device and user
 * fields, and one SyncRequestTable entry for each table to sync.
 */
using System;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncReqestHeader
    {
        public int MapVersion { get; set; }
        public string CurrentVersion { get; set; }
        public List<SyncRequestTable> SyncRequestTables { get; set; }
        public DateTime SyncRequestDate { get; set; }
        public double? AppVersion { get; set; }
        public string L_Loc { get; set; }
        public DateTime? L_DT { get; set; }
        public string U_Id { get; set; }
        public string DevicePlatform { get; set; }

        public SyncReqestHeader()
        {
            // The list starts empty, so tables can be added without a null check.
            SyncRequestTables = new List<SyncRequestTable>();
        }
    }
}
