/*
 * Wraps a list of UserGeofenceEventEntity records as SyncData, which the constructor initialises
 * to an empty list so it is not null.
 */
using System.Collections.Generic;
using Zenvador.NormeTia.Core.Models.UserData;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncUserGeofenceEventData
    {
        public List<UserGeofenceEventEntity> SyncData { get; set; }
        public SyncUserGeofenceEventData()
        {
            SyncData = new List<UserGeofenceEventEntity>();
        }
    }
}
