/*
 * Carries a sync status message, a connection flag with the device's connection profiles, and an
 * optional error flag and text, all as public mutable fields.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Zenvador.NormeTia.Core.Services
{
    public class SyncEventArgs
    {
        /// <summary>
        /// Set from the constructor's IsConnected argument.
        /// </summary>
        public bool HasConnectionState;
        public IEnumerable<ConnectionProfile> ConnectionState;
        public string Message;

        public bool HasError;
        public string ErrorMessage;

        /// <summary>
        /// HasError and ErrorMessage are set independently; when omitted they default to false and
        /// null.
        /// </summary>
        public SyncEventArgs(string Message, bool IsConnected, IEnumerable<ConnectionProfile> ConnectionState, bool HasError = false, string ErrorMessage = null)
        {
            this.Message = Message;
            this.HasConnectionState = IsConnected;
            this.ConnectionState = ConnectionState;
            this.HasError = HasError;
            this.ErrorMessage = ErrorMessage;
        }
    }
}
