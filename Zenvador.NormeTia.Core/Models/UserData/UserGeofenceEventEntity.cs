/*
 * Geofence event recorded on the device with a message, geofence identifier, time, Status,
 * Processsed flag and version and user fields; SyncUserGeofenceEventData wraps lists of these.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models.UserData
{
    public class UserGeofenceEventEntity
    {
        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string EventMessage { get; set; }
        public string GeofenceIdentifier { get; set; }
        /// <summary>
        /// Unlike UserEventEntity, EventAt is not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime EventAt { get; set; }
        public bool Processsed { get; set; }
        public string Status { get; set; }
        public DateTime CreatedAt { get; set; }

        public int MapVersion { get; set; }
        public string CurrentVersion { get; set; }
        public string L_Loc { get; set; }
        public DateTime? L_DT { get; set; }
        public string U_Id { get; set; }
        public string DevicePlatform { get; set; }
    }
}
