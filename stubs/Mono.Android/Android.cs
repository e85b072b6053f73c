// Stand-in for Mono.Android (Xamarin.Android's binding of the Android SDK): the few Android types the
// Android head names. An Activity here is a plain object whose lifecycle methods the host stand-in
// (Xamarin.Forms.Platform.Android) calls in Android's order: OnCreate, OnStart, OnResume, ... OnDestroy.
using System;

namespace Android.OS
{
    /// <summary>The saved instance state handed to OnCreate; the host starts every activity fresh.</summary>
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.App
{
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Xamarin.Android rewrites library resource ids to the app's here. The head is the only
        /// resource holder and its ids are final, so there is nothing to rewrite.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
