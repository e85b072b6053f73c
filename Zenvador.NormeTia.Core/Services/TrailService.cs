/*
 * Loads trail data from the local database into map-ready objects, groups trail sections into list
 * rows, offers a fixed list of map layers, and records usage events together with a location
 * string. TrailService keeps the decoded tracks in TrackItems and the points of interest in
 * LocalPOIEntities, filling each on first use. The section and lookup methods call
 * GetTrackPolylines when TrackItems is empty. Construction assigns a persistent user id and starts
 * saving an "AppStarted" event without waiting for it. LogUsage and Register both get their
 * location text from GetLocString, which also updates the stored last location.
 */
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.BackendAPI;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zenvador.NormeTia.Core.Services
{
    public class TrailService : ITrailService
    {
        /// <summary>
        /// Saves the "AppStarted" event; the constructor runs it once with a null parameter.
        /// </summary>
        public ICommand Register { get; }
        public CameraPosition CameraPosition { get; set; }
        /// <summary>
        /// Cache of decoded tracks. The first successful load fills it, and from then on every
        /// loader returns this same list instead of reading the database again.
        /// </summary>
        public List<TrackItem> TrackItems { get; set; }
        /// <summary>
        /// Cache of points of interest. It stays null until GetPOIEntityItemsAsync runs.
        /// </summary>
        public List<LocalPOIEntity> LocalPOIEntities { get; set; }
        /// <summary>
        /// Persisted settings holding the user id, the time of the last map event and the last
        /// serialized location.
        /// </summary>
        private AppSettingsStore appSettings = new AppSettingsStore();

        public TrailService()
        {
            // Reads both database properties inside a try, so an exception thrown while getting
            // them is sent to Crashes and construction carries on.
            try
            {
                var db = AppService.Database;
                var udb = AppService.UserDatabase;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            TrackItems = new List<TrackItem>();
            // The id is created only when none is stored, so the same value is reused on later
            // launches and passed to AppCenter and to every saved event.
            if (string.IsNullOrEmpty(appSettings.U_ID))
            {
                appSettings.U_ID = Guid.NewGuid().ToString();
            }
            AppCenter.SetUserId(appSettings.U_ID);
            // The async lambda returns to its caller at its first await, so Execute on the next
            // lines does not block the constructor. Any failure while saving is only reported to
            // Crashes.
            Register = new Command(async () =>
            {
                try
                {
                    VersionTracking.Track();
                    var e = new UserEventEntity
                    {
                        CreatedAt = DateTime.UtcNow,
                        EventAt = DateTime.UtcNow,
                        DevicePlatform = DeviceInfo.Platform.ToString(),
                        Processsed = false,
                        MapVersion = 4,
                        CurrentVersion = VersionTracking.CurrentVersion,
                        EventType = "AppStarted",
                        L_DT = DateTime.UtcNow,
                        U_Id = appSettings.U_ID,
                    };
                    // Passing false skips the device location lookup, so the saved text carries at
                    // most the last stored location.
                    e.L_Loc = await GetLocString(false);
                    await AppService.UserDatabase.SaveUserEventEntityAsync(e, true);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
            // Runs the registration immediately, each time a TrailService is constructed.
            Register.Execute(null);
        }

        public async Task ProcessOldDatabaseAsync()
        {
            await AppService.ProcessOldDatabaseAsync();
        }

        public async Task LogUsage(string eventType)
        {
            // remove multiple events
            try
            {
                // "MapSelected" and "OnResume" are throttled to one per hour. U_LastMapEvent is
                // updated for every event type, so any logged event restarts the hour. Example:
                // MapSelected at 10:00 is saved, OnResume at 10:30 is skipped, and OnResume at
                // 11:05 is saved.
                if (eventType == "MapSelected" || eventType == "OnResume")
                {
                    if (this.appSettings.U_LastMapEvent.AddHours(1) > DateTime.UtcNow)
                        return;
                }
                this.appSettings.U_LastMapEvent = DateTime.UtcNow;

                var e = new UserEventEntity
                {
                    CreatedAt = DateTime.UtcNow,
                    EventAt = DateTime.UtcNow,
                    DevicePlatform = DeviceInfo.Platform.ToString(),
                    Processsed = false,
                    MapVersion = 4,
                    CurrentVersion = VersionTracking.CurrentVersion,
                    EventType = eventType,
                    L_DT = DateTime.UtcNow,
                    U_Id = appSettings.U_ID,
                };
                // Passing true asks for a fresh or cached device location when permission is
                // already granted.
                e.L_Loc = await GetLocString(true);
                await AppService.UserDatabase.SaveUserEventEntityAsync(e, true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Queries the database only while the cache is null or empty, so an empty result leads to
        /// another query on the next call.
        /// </summary>
        public async Task<List<LocalPOIEntity>> GetPOIEntityItemsAsync()
        {
            if (LocalPOIEntities == null || LocalPOIEntities.Count == 0)
            {
                LocalPOIEntities = await AppService.Database.GetAllPOIEntityAsync();
            }
            return LocalPOIEntities;
        }
        public async Task<List<LocalTrackEntity>> GetTrackPolylinesAsync()
        {
            return await AppService.Database.GetAllLocalTrackEntityAsync();
        }
        /// <summary>
        /// Fills TrackItems the same way as GetTrackPolylines but has no try/catch, so a database
        /// or decoding exception reaches the caller.
        /// </summary>
        public async Task<List<TrackItem>> GetTrackPolylines_iOS_Async()
        {
            if (this.TrackItems.Count > 0)
                return this.TrackItems;

            var items = await AppService.Database.GetAllLocalTrackEntityAsync();
            foreach (var item in items)
            {
                var trackItem = new TrackItem
                {
                    Locations = GoogleMapsPolylineConverter.Decode(item.EncodedPath),
                    Category = item.Category,
                    Color = item.Color,
                    CreatedAt = item.CreatedAt,
                    UpdatedAt = item.UpdatedAt,
                    CreatedBy = item.CreatedBy,
                    CycleType = item.CycleType,
                    Sequence = item.Sequence,
                    Deleted = item.Deleted,
                    EncodedPath = item.EncodedPath,
                    FromKm = item.FromKm,
                    GuideBook = item.GuideBook,
                    HazardZone = item.HazardZone,
                    HtmlLink = item.HtmlLink,
                    Island = item.Island,
                    LegalStatus = item.LegalStatus,
                    LengthKm = item.LengthKm,
                    MapName = item.MapName,
                    Notes = item.Notes,
                    PkId = item.PkId,
                    StatusType = item.StatusType,
                    TaName = item.TaName,
                    TaRegion = item.TaRegion,
                    ToKm = item.ToKm,
                    TrackDescription = item.TrackDescription,
                    TrackName = item.TrackName,
                    TrackOrder = item.TrackOrder,
                    UpdatedBy = item.UpdatedBy,
                    WalkId = item.WalkId,
                    PDFItems = item.PDFItems
                };

                // Each polyline is clickable, drawn at ZIndex 1001 and tagged with the track's
                // PkId, the value GetTrackSectionByTrackItemId accepts.
                var polyline = GoogleMapsPolylineConverter.ConvertLocationsToPolyline(trackItem.Locations);
                polyline.IsClickable = true;
                polyline.Tag = item.PkId;

                polyline.ZIndex = 1001;
                trackItem.Polyline = polyline;

                this.TrackItems.Add(trackItem);
            }

            return this.TrackItems;
        }
        /// <summary>
        /// Builds one list row per WalkId from sections outside hazard zones. FromKm is the
        /// smallest start, ToKm the largest end and TotalKm the sum of lengths. Example: sections
        /// 0–5 (5 km) and 5–12 (7 km) give 0, 12 and 12. The name, order and PkId come from the
        /// group's first section in TrackItems order.
        /// </summary>
        public async Task<List<TrackListItem>> GetTrackSections()
        {
            if (this.TrackItems.Count == 0)
                await GetTrackPolylines();

            return this.TrackItems.Where(x => x.HazardZone == false).GroupBy(r => r.WalkId).Select(
                g => new TrackListItem
                {
                    HazardZone = g.First().HazardZone,
                    TrackName = g.Key,
                    TrackDescription = $"{ g.First().TaName }, { g.First().TaRegion }",
                    FromKm = g.Min(a => a.FromKm),
                    ToKm = g.Max(a => a.ToKm),
                    TotalKm = g.Sum(a => a.LengthKm),
                    Order = g.First().TrackOrder,
                    PkId = g.First().PkId
                }
                ).Where(x => x.HazardZone == false).ToList();
        }
        /// <summary>
        /// Same grouping as GetTrackSections, but hazard-zone sections are kept and HazardZone is
        /// not copied onto the rows.
        /// </summary>
        public async Task<List<TrackListItem>> GetTrackSections_iOS()
        {
            if (this.TrackItems.Count == 0)
                await GetTrackPolylines();

            return this.TrackItems.GroupBy(r => r.WalkId).Select(
                g => new TrackListItem
                {
                    TrackName = g.Key,
                    TrackDescription = $"{ g.First().TaName }, { g.First().TaRegion }",
                    FromKm = g.Min(a => a.FromKm),
                    ToKm = g.Max(a => a.ToKm),
                    TotalKm = g.Sum(a => a.LengthKm),
                    Order = g.First().TrackOrder,
                    PkId = g.First().PkId
                }
                ).ToList();
        }
        /// <summary>
        /// Builds a new list on each call. The list order is the display order, so PkId 5 comes
        /// first.
        /// </summary>
        public List<MapListItem> GetMapTypes()
        {
            var maps = new List<MapListItem>
            {
                new MapListItem { PkId=5, MapDescription = "NZ Topo", SelectedMapType = "NZLinzTopo50" },
                new MapListItem { PkId=1, MapDescription = "Google Maps (online only)", SelectedMapType = "GoogleStreet" },
                new MapListItem { PkId=2, MapDescription = "Google Terrain (online only)", SelectedMapType = "GoogleTerrain" },
                new MapListItem { PkId=3, MapDescription = "Google Satellite (online only)", SelectedMapType = "GoogleSatellite" },
                new MapListItem { PkId=4, MapDescription = "NZ Topo (online only)", SelectedMapType = "NZLinzTopo50OnLine" },
                new MapListItem { PkId=6, MapDescription = "NZ Aerial (online only)", SelectedMapType = "NZLinzAerial" },
            };
            return maps.ToList();
        }

        /// <summary>
        /// Returns a status word, a comma, then JSON. "OK" means a new location was stored.
        /// "OKNull" means none was obtained. An exception type name means that exception was
        /// caught. When no location is available, the stored JSON is appended if there is one, and
        /// otherwise only the status word is returned.
        /// </summary>
        public async Task<string> GetLocString(bool requestLocation)
        {
            string lastStoredLocation = string.Empty;
            try
            {
                var result = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                Xamarin.Essentials.Location location = null;
                
                // Only asks for a location when permission is already granted. Permission is never
                // requested here.
                if (result == PermissionStatus.Granted && requestLocation )
                {
                    // Get cached location, else get real location.
                    location = await Geolocation.GetLastKnownLocationAsync();
                    if (location == null)
                    {
                        // Fallback when nothing is cached. It waits at most one second at medium
                        // accuracy.
                        location = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.Medium,
                            Timeout = TimeSpan.FromSeconds(1)
                        });
                    }
                }

                // The stored location is read only after the lookups, so an exception thrown
                // earlier leaves it empty and the catch blocks return just the status word.
                lastStoredLocation = this.appSettings.L_Loc;
                if (location != null)
                {
                    // Latitude and longitude are stored multiplied by 111, not as raw degrees. For
                    // example, latitude -41.0 is saved as -4551.0.
                    var loc = new Loc
                    {
                        Accuracy = location.Accuracy,
                        Altitude = location.Altitude,
                        Course = location.Course,
                        IsFromMockProvider = location.IsFromMockProvider,
                        Latitude = location.Latitude * 111,
                        Longitude = location.Longitude * 111,
                        Speed = location.Speed,
                        Timestamp = location.Timestamp,
                    };
                    // Overwrites the stored location, so the next call that gets no location falls
                    // back to this value.
                    this.appSettings.L_Loc = JsonConvert.SerializeObject(loc);

                    return "OK," + this.appSettings.L_Loc;
                }
                else
                {
                    if (!string.IsNullOrEmpty(lastStoredLocation))
                        return "OKNull," + lastStoredLocation;
                    else
                        return "OKNull";
                }
            }
            catch (FeatureNotSupportedException)
            {
                if (!string.IsNullOrEmpty(lastStoredLocation))
                    return "FeatureNotSupportedException," + lastStoredLocation;
                else
                    return "FeatureNotSupportedException";
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
                if (!string.IsNullOrEmpty(lastStoredLocation))
                    return "FeatureNotEnabledException," + lastStoredLocation;
                else
                    return "FeatureNotEnabledException";
            }
            catch (PermissionException)
            {
                // Handle permission exception
                if (!string.IsNullOrEmpty(lastStoredLocation))
                    return "PermissionException," + lastStoredLocation;
                else
                    return "PermissionException";
            }
            catch (Exception)
            {
                // Unable to get location
                if (!string.IsNullOrEmpty(lastStoredLocation))
                    return "Exception," + lastStoredLocation;
                else
                    return "Exception";
            }
        }
        /// <summary>
        /// Decodes each stored track's encoded path into points and a polyline, copying every
        /// entity field onto a TrackItem. On any exception it returns null, and items added before
        /// the exception stay in TrackItems.
        /// </summary>
        public async Task<List<TrackItem>> GetTrackPolylines()
        {
            try
            {
                if (TrackItems.Count > 0) return TrackItems;

                var items = await AppService.Database.GetAllLocalTrackEntityAsync();
                foreach (var item in items)
                {
                    var trackItem = new TrackItem
                    {
                        Locations = GoogleMapsPolylineConverter.Decode(item.EncodedPath),
                        Category = item.Category,
                        Color = item.Color,
                        CreatedAt = item.CreatedAt,
                        UpdatedAt = item.UpdatedAt,
                        CreatedBy = item.CreatedBy,
                        CycleType = item.CycleType,
                        Sequence = item.Sequence,
                        Deleted = item.Deleted,
                        EncodedPath = item.EncodedPath,
                        FromKm = item.FromKm,
                        GuideBook = item.GuideBook,
                        HazardZone = item.HazardZone,
                        HtmlLink = item.HtmlLink,
                        Island = item.Island,
                        LegalStatus = item.LegalStatus,
                        LengthKm = item.LengthKm,
                        MapName = item.MapName,
                        Notes = item.Notes,
                        PkId = item.PkId,
                        StatusType = item.StatusType,
                        TaName = item.TaName,
                        TaRegion = item.TaRegion,
                        ToKm = item.ToKm,
                        TrackDescription = item.TrackDescription,
                        TrackName = item.TrackName,
                        TrackOrder = item.TrackOrder,
                        UpdatedBy = item.UpdatedBy,
                        WalkId = item.WalkId,
                        PDFItems = item.PDFItems
                    };

                    var polyline = GoogleMapsPolylineConverter.ConvertLocationsToPolyline(trackItem.Locations);
                    polyline.IsClickable = true;
                    polyline.Tag = item.PkId;

                    polyline.ZIndex = 1001;
                    trackItem.Polyline = polyline;
                    this.TrackItems.Add(trackItem);
                }

                return this.TrackItems;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Looks up the section by PkId, then returns every section sharing its WalkId, sorted by
        /// FromKm. An unknown PkId gives an empty list.
        /// </summary>
        public async Task<List<TrackItem>> GetTrackSectionByTrackItemId(int pkId)
        {
            if (this.TrackItems.Count == 0)
                await GetTrackPolylines();

            var ti = TrackItems.Where(t => t.PkId == pkId).FirstOrDefault();
            if (ti == null)
                return new List<TrackItem>();
            return this.TrackItems.Where(t => t.WalkId == ti.WalkId).OrderBy(t => t.FromKm).ToList();
        }
        /// <summary>
        /// Returns the first section whose TrackName matches exactly, or null when there is none.
        /// </summary>
        public async Task<TrackItem> GetTrackSectionByTrackName(string name)
        {
            if (this.TrackItems.Count == 0)
                await GetTrackPolylines();

            return TrackItems.Where(t => t.TrackName == name).FirstOrDefault();
        }
        /// <summary>
        /// True only when the point-of-interest cache holds at least one entry.
        /// </summary>
        public bool PinsLoaded()
        {
            if (LocalPOIEntities != null && LocalPOIEntities.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Reads the database on every call, without caching.
        /// </summary>
        public async Task<List<LocalTrackStatusEntity>> GetTrailStatusItems()
        {
            return await AppService.Database.GetAllLocalTrackStatusEntityAsync();
        }
        public async Task<List<LocalEnhancedTrackStatusEntity>> GetEnhancedTrailStatusItems()
        {
            return await AppService.Database.GetAllLocalEnhancedTrackStatusEntityAsync();
        }
    }
    /// <summary>
    /// A track entity extended with its decoded points, its map polyline and display text for list
    /// cells.
    /// </summary>
    public class TrackItem : LocalTrackEntity
    {
        public Polyline Polyline { get; set; }
        public List<GoogleMapsPolylineConverter.Location> Locations { get; set; }
        public string DisplayLine1
        {
            get
            {
                // Example: FromKm 0, ToKm 12 and LengthKm 12 give "Km 0 to 12   -   12 Total Km ".
                return $"Km {FromKm} to {ToKm}   -   {LengthKm} Total Km ";
            }
        }
        public string DisplayLine2
        {
            get
            {
                return $"{ Category }";
            }
        }
        public string DisplayLine3
        {
            get
            {
                // Always returns an empty string.
                return $"";
            }
        }
    }
}
