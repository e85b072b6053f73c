/*
 * Trail maintenance survey record stored in SQLite. It has the same columns as UserEventEntity:
 * type, message, optional time, Status, geofence identifier, version and user fields, and a
 * Processsed flag.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models.UserData
{
    public class UserTrailMaintenanceSurveyEntity
    {
        /// <summary>
        /// The nullable auto-increment key lets SQLite number new records.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? PkId { get; set; }
        public string EventType { get; set; }
        public string EventMessage { get; set; }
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
