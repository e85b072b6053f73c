// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity, the part of the
// Xamarin.Forms Android platform that an Android head calls. There are no renderers: the host
// (HostConsole) shows the pages as text and feeds them taps from a console.
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;

        internal Application Application => _application;

        protected void LoadApplication(Application application)
        {
            Application.Current = _application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            // SendSleep saves Application.Properties, as Android's platform does when the app leaves the screen.
            _application?.SendSleep();
        }

        /// <summary>What Android does with the launcher activity of an app it starts.</summary>
        internal static void Launch(FormsAppCompatActivity activity)
        {
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }

        internal static void Finish(FormsAppCompatActivity activity)
        {
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
        }
    }
}
