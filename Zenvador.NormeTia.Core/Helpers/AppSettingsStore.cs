/*
 * Persists user and map preferences as key-value pairs in the Plugin.Settings store reached
 * through CrossSettings, so the values outlive the app process. Each persisted property reads with
 * GetValueOrDefault and writes with AddOrUpdateValue, so nothing is cached: every get goes to the
 * store and every set writes at once. A few properties are plain auto-properties that exist only
 * on the instance. ClearAllData empties the shared store, after which the persisted properties
 * return their defaults.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;

namespace Zenvador.NormeTia.Core.Helpers
{
    public class AppSettingsStore
    {
        #region User Authentication Object Persistent

        /// <summary>
        /// With nothing stored, these authentication properties read as an empty string or false,
        /// so a user who never signed in reads as logged out rather than as null.
        /// </summary>
        public string Name { get => AppSettings.GetValueOrDefault(nameof(Name), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(Name), value); }
        public string UserIdentifier { get => AppSettings.GetValueOrDefault(nameof(UserIdentifier), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserIdentifier), value); }
        public string GivenName { get => AppSettings.GetValueOrDefault(nameof(GivenName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(GivenName), value); }
        public string TrailName { get => AppSettings.GetValueOrDefault(nameof(TrailName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(TrailName), value); }
        public string EmailAddress { get => AppSettings.GetValueOrDefault(nameof(EmailAddress), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(EmailAddress), value); }
        public string FamilyName { get => AppSettings.GetValueOrDefault(nameof(FamilyName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(FamilyName), value); }
        public bool IsLoggedIn { get => AppSettings.GetValueOrDefault(nameof(IsLoggedIn), false); set => AppSettings.AddOrUpdateValue(nameof(IsLoggedIn), value); }

        #endregion User Authentication Object Persistent

        /// <summary>
        /// UId, PassedWelcomePage and Map_TrackStrokeWidth are not written to settings. They start
        /// as null or false on each new instance, and ClearAllData leaves them untouched. UId can
        /// be set only from within this assembly.
        /// </summary>
        public string UId { get; internal set; }

        public bool PassedWelcomePage { get; set; }

        public string Map_TrackStrokeWidth { get; set; }

        /// <summary>
        /// Every persisted property uses nameof of itself as its key, so renaming a property
        /// changes the key and any value saved under the old name is no longer found.
        /// </summary>
        public string Map_LastTileCode
        {
            get => AppSettings.GetValueOrDefault(nameof(Map_LastTileCode), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Map_LastTileCode), value);
        }

        public bool DefaultSettingsLoaded
        {
            get => AppSettings.GetValueOrDefault(nameof(DefaultSettingsLoaded), false);
            set => AppSettings.AddOrUpdateValue(nameof(DefaultSettingsLoaded), value);
        }

        /// <summary>
        /// The marker toggles default to true, while ShowMapLegend and ShowElevationLine default to
        /// false.
        /// </summary>
        public bool Show10KmMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(Show10KmMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(Show10KmMarker), value);
        }

        public bool ShowKmMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowKmMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowKmMarker), value);
        }

        public bool ShowMapLegend
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowMapLegend), false);
            set => AppSettings.AddOrUpdateValue(nameof(ShowMapLegend), value);
        }

        public bool ShowElevationLine
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowElevationLine), false);
            set => AppSettings.AddOrUpdateValue(nameof(ShowElevationLine), value);
        }

        public bool ShowHutMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowHutMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowHutMarker), value);
        }

        public bool ShowWaterMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowWaterMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowWaterMarker), value);
        }

        public bool ShowCampsiteMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowCampsiteMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowCampsiteMarker), value);
        }

        public bool ShowHolidayParkMarker
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowHolidayParkMarker), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowHolidayParkMarker), value);
        }

        public int PathSize
        {
            // Defaults to 4 when unset; the setter stores any int with no range check.
            get => AppSettings.GetValueOrDefault(nameof(PathSize), 4);
            set => AppSettings.AddOrUpdateValue(nameof(PathSize), value);
        }

        public int MapType
        {
            get => AppSettings.GetValueOrDefault(nameof(MapType), 1);
            set => AppSettings.AddOrUpdateValue(nameof(MapType), value);
        }

        public string PathColorHex
        {
            // The default colour is kept and returned as a string, and values written back are
            // stored as given without a format check.
            get => AppSettings.GetValueOrDefault(nameof(PathColorHex), "FF1751FD");
            set => AppSettings.AddOrUpdateValue(nameof(PathColorHex), value);
        }

        public bool PathColorOverride
        {
            get => AppSettings.GetValueOrDefault(nameof(PathColorOverride), false);
            set => AppSettings.AddOrUpdateValue(nameof(PathColorOverride), value);
        }

        public string PathColorPosition
        {
            // The default is one string holding two numbers separated by a colon; readers must
            // split and parse it themselves.
            get => AppSettings.GetValueOrDefault(nameof(PathColorPosition), "0.624482982353478:0.550342261904762");
            set => AppSettings.AddOrUpdateValue(nameof(PathColorPosition), value);
        }

        public string L_Loc
        {
            get => AppSettings.GetValueOrDefault(nameof(L_Loc), "");
            set => AppSettings.AddOrUpdateValue(nameof(L_Loc), value);
        }

        public DateTime L_Dt
        {
            // With no stored value, the default is DateTime.UtcNow taken at each read, so two
            // reads of an unset value differ and nothing is saved until the setter runs.
            get => AppSettings.GetValueOrDefault(nameof(L_Dt), DateTime.UtcNow);
            set => AppSettings.AddOrUpdateValue(nameof(L_Dt), value);
        }

        public bool S_KillSyncs
        {
            get => AppSettings.GetValueOrDefault(nameof(S_KillSyncs), false);
            set => AppSettings.AddOrUpdateValue(nameof(S_KillSyncs), value);
        }

        public string U_ID
        {
            get => AppSettings.GetValueOrDefault(nameof(U_ID), "");
            set => AppSettings.AddOrUpdateValue(nameof(U_ID), value);
        }

        public DateTime U_LastSynced
        {
            // The sync timestamps default to DateTime.MinValue, so before their first write any
            // real date compares as later than the stored one.
            get => AppSettings.GetValueOrDefault(nameof(U_LastSynced), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(U_LastSynced), value);
        }

        public DateTime U_LastMapEvent
        {
            get => AppSettings.GetValueOrDefault(nameof(U_LastMapEvent), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(U_LastMapEvent), value);
        }

        public DateTime U_LastUserDataSynced
        {
            get => AppSettings.GetValueOrDefault(nameof(U_LastUserDataSynced), DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(nameof(U_LastUserDataSynced), value);
        }

        /// <summary>
        /// This store is static and resolved from CrossSettings.Current on every access, so all
        /// instances of this class share it.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public static void ClearAllData()
        {
            // After this call every persisted property returns its default, while the in-memory
            // auto-properties keep their values.
            AppSettings.Clear();
        }
    }
}
