// Stand-in for Microsoft.AppCenter (core, Analytics, Crashes): a plain SDK that logs each call to stderr
// as "[AppCenter] ..." and never throws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void SetUserId(string userId) => Log("SetUserId " + userId);

        internal static void Log(string line) => Console.Error.WriteLine("[AppCenter] " + line);

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Log("TrackEvent " + name + AppCenter.Format(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Unlike App Center, which queues a handled-error report to send, this stub only prints
        /// the exception.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Log("TrackError " + exception + AppCenter.Format(properties));
    }
}
