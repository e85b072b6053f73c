// Stand-in for the Android system's start of an app: compiled into the Android head (see its project
// file), it hands the process to the host, which launches the head's [Activity(MainLauncher = true)].
namespace Xamarin.Forms.Platform.Android
{
    static class Launcher
    {
        static void Main(string[] args) => HostConsole.Main(args);
    }
}
