// Stand-in for Xamarin.Essentials (device part): plays the phone from the settings (environment variables)
// NORMETIA_NETWORK, NORMETIA_LOCATION, NORMETIA_LOCATION_PERMISSION and NORMETIA_DENSITY.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }

    public enum ConnectionProfile { WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        // NORMETIA_NETWORK=none: no internet; anything else: internet over Wi-Fi.
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("NORMETIA_NETWORK") == "none" ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkAccess == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];

        /// <summary>
        /// Never raised in this stub, unlike Xamarin.Essentials, which raises it when the
        /// connection changes; NetworkAccess reads NORMETIA_NETWORK on every call, so a changed
        /// setting shows only when the app next asks.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public enum PermissionStatus { Unknown, Denied, Granted }

    public static class Permissions
    {
        /// <summary>
        /// Kept only in memory, so each run starts with nothing asked and CheckStatusAsync gives
        /// Denied until RequestAsync runs again, unlike Android, where a granted permission stays
        /// granted across launches.
        /// </summary>
        static readonly HashSet<Type> requested = new HashSet<Type>();

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        // Denied until the app asks; then what the walker answers (NORMETIA_LOCATION_PERMISSION, default granted).
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (requested)
                return Task.FromResult(requested.Contains(typeof(TPermission)) ? Answer() : PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (requested)
                requested.Add(typeof(TPermission));
            return Task.FromResult(Answer());
        }

        static PermissionStatus Answer() =>
            Environment.GetEnvironmentVariable("NORMETIA_LOCATION_PERMISSION") == "denied" ? PermissionStatus.Denied : PermissionStatus.Granted;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Course { get; set; }
        public double? Speed { get; set; }
        public bool IsFromMockProvider { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public enum GeolocationAccuracy { Default, Lowest, Medium }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// Location services count as always on: this stub never throws FeatureNotEnabledException,
    /// which Xamarin.Essentials throws when they are turned off.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        // With no location known the phone searches until the request's timeout and finds nothing; the
        // search is work in progress, as the host sees it.
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var fix = Fix();
            if (fix == null)
                await Task.Run(() => System.Threading.Thread.Sleep(request.Timeout));
            return fix;
        }

        // NORMETIA_LOCATION = "lat,lon"; unset: no location known.
        static Location Fix()
        {
            if (Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted");
            var setting = Environment.GetEnvironmentVariable("NORMETIA_LOCATION");
            if (string.IsNullOrEmpty(setting))
                return null;
            var parts = setting.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double density)
        {
            Density = density;
        }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // NORMETIA_DENSITY: pixels per dp (default 2).
        public static DisplayInfo MainDisplayInfo =>
            new DisplayInfo(double.Parse(Environment.GetEnvironmentVariable("NORMETIA_DENSITY") ?? "2", CultureInfo.InvariantCulture));
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class VersionTracking
    {
        // The installed app's version name.
        public static string CurrentVersion => "6.0";

        // The version history it would record is never read by the app.
        public static void Track()
        {
        }
    }
}
