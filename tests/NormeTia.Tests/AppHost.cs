using System;
using System.IO;
using Xamarin.Forms.Platform.Android;
using Zenvador.NormeTia.Droid;

namespace NormeTia.Tests
{
    /// <summary>
    /// The app, started once for all tests through MainActivity as the host starts it, on a fresh
    /// phone storage (NORMETIA_DATA); tests drive it with the console's commands.
    /// </summary>
    public static class AppHost
    {
        static readonly Lazy<string> Started = new Lazy<string>(() =>
        {
            var data = Path.Combine(Path.GetTempPath(), "normetia-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("NORMETIA_DATA", data);
            HostConsole.Start(typeof(MainActivity).Assembly);
            return data;
        });

        /// <summary>The phone's storage folder of the running app.</summary>
        public static string Data => Started.Value;

        /// <summary>Runs a console command once the work it starts has settled and returns what it printed.</summary>
        public static string Run(string command)
        {
            _ = Started.Value;
            return HostConsole.Run(command);
        }
    }
}
