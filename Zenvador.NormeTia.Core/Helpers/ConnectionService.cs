/*
 * Wraps Xamarin.Essentials Connectivity: IsConnected is true only for full Internet access, so
 * None, Local or ConstrainedInternet count as offline.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Zenvador.NormeTia.Core.Helpers
{
    public static class ConnectionService
    {
        public static bool IsConnected()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public static IEnumerable<ConnectionProfile> GetConnectionTypes()
        {
            return Connectivity.ConnectionProfiles;
        }
    }
}
