using System;

namespace Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels
{
    /// <summary>
    /// The two dates are DateTimeOffset, so they compare correctly across time zones.
    /// </summary>
    public class SyncRequestTable
    {
        /// <summary>
        /// Table name to be syncd
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// First time the sync  was requested
        /// </summary>
        public DateTimeOffset FirstRequestDate { get; set; }
        /// <summary>
        /// Last time the sync  was requested
        /// </summary>
        public DateTimeOffset LastRequestDate { get; set; }
    }
}
