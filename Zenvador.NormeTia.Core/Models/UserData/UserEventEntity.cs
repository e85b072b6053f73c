/*
 * Event recorded on the device with a type, message, optional time, geofence identifier, version
 * and user fields and a Processsed flag; SyncUserEventData wraps lists of these.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models.UserData
{
    public class UserEventEntity
    {
        /// <summary>
        /// The key is left null on new records so that SQLite can assign it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string EventType { get; set; }
        public string EventMessage { get; set; }
        /// <summary>
        /// EventAt is nullable here, so an event may have no time.
        /// </summary>
        public DateTime? EventAt { get; set; }
        public string Status { get; set; }

        public string GeofenceIdentifier { get; set; }
        public int MapVersion { get; set; }
        public string CurrentVersion { get; set; }
        public string L_Loc { get; set; }
        public DateTime? L_DT { get; set; }
        public string U_Id { get; set; }
        public string DevicePlatform { get; set; }
        public bool Processsed { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
