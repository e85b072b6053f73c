/*
 * Wraps a list of UserEventEntity records as SyncData, which the constructor starts as an empty
 * list.
 */
using System.Collections.Generic;
using Zenvador.NormeTia.Core.Models.UserData;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    public class SyncUserEventData
    {
        public List<UserEventEntity> SyncData { get; set; }
        public SyncUserEventData()
        {
            SyncData = new List<UserEventEntity>();
        }
    }
}
