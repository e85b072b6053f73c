/*
 * Shows a map page backed by a MapPageViewModel. The constructor restores the last camera bounds
 * and position from Application.Current.Properties, or uses fixed defaults, and hooks the map's
 * camera events so that pins load for the visible area and zoom. The view model raises MyEvent
 * with a string message, and the page turns each message into a track or pin redraw on the UI
 * thread, colouring track points by elevation through GetSpeedColor. A map style chosen elsewhere
 * arrives through the MessagingCenter "mapType" message; ChangeMapTypeAsync sets a Google map type
 * or a tile layer and saves the code, and OnAppearing reapplies it on first appearance. The submit
 * button checks three pickers before building a survey entry.
 */
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Linq;
using System.Threading.Tasks;
using NormeTia.Core.Skia.Presentation.Views.MapHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.Models.UserData;
using Xamarin.Forms.GoogleMaps.Logics;
using Xamarin.Essentials;
using Microsoft.Identity.Client;
using System.Threading;
using NormeTia.Core.Skia.Helpers;
using Newtonsoft.Json;
using Zenvador.NormeTia.Core.Services;
using Autofac;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class TrailMaintenanceSurveyDeatilPage : ContentPage
	{
        /// <summary>
        /// Sheet positions that OnAppearing sets from App.screenHeight.
        /// </summary>
        private double yHalfPosition;
        private double yFullPosition;
        private double yZeroPosition;
        private int currentPosition;
        private double currentPositionY;
        private bool up;
        private bool down;
        private bool isTurnY;
        private double valueY;
        private double y;
        /// <summary>
        /// The tile layer that ChangeMapTypeAsync added last, kept so it can be dropped before
        /// another style is applied; it is null after a plain Google map type is chosen.
        /// </summary>
        private TileLayer objTile;

        /// <summary>
        /// Map_PropertyChanged sets this on the first CameraPosition change, and while it is true
        /// that handler does nothing.
        /// </summary>
        public bool NeedsLoading { get; private set; }
        private bool _showTopo { get; set; }
        private bool _showLocationStats { get; set; }
        /// <summary>
        /// Makes the one-time setup block in OnAppearing run only on the first appearance.
        /// </summary>
        private bool _initialized = false;
        private LatLong _latLong;
        /// <summary>
        /// Supplies the stored line colour, width and toggles; the Set methods write the values
        /// they apply back to it.
        /// </summary>
        readonly AppSettingsStore appSettings = new AppSettingsStore();
        MapPageViewModel viewModel;
        private ITrailService _trailService;

        /// <summary>
        /// Wires the view model to the map, subscribes to the page's events, applies stored
        /// settings and chooses the initial camera.
        /// </summary>
        public TrailMaintenanceSurveyDeatilPage()
		{
			BindingContext = viewModel = new MapPageViewModel();
            InitializeComponent();
            // Resolved from the Autofac container. SaveEntryAsync uses it for the location string
            // and checks it for null.
            _trailService = Zenvador.NormeTia.Core.Services.IoC.Container.Resolve<ITrailService>();
            // This comes after InitializeComponent because the map control only exists once the
            // XAML has loaded.
            viewModel.Map = map.GoogleMapReference;

            this.viewModel.MyEvent += this.ViewModel_MyEvent;

            map.GoogleMapReference.PropertyChanged += Map_PropertyChanged;

            map.GoogleMapReference.CameraIdled += GoogleMapReference_CameraIdled;

            // App Settings
            SetElevationLineButton(appSettings.ShowElevationLine);
            SetKmButton(appSettings.ShowKmMarker);
            SetShowMapLegend(appSettings.ShowMapLegend);
            SetLocationSettingsWarning();
            map.ShowCenterCrossPoint = true;

            // The argument is a map type code. After switching, the handler pops the top page of
            // the detail NavigationPage, and the casts require MainPage to be a MasterDetailPage
            // whose Detail is a NavigationPage.
            MessagingCenter.Subscribe<MapListItem, String>(this, "mapType", (s, arg) => { ChangeMapTypeAsync(arg); (((Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage)).PopAsync(); });
            // Map events
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            // CameraIdled now has two handlers from this page: GoogleMapReference_CameraIdled and
            // this pin-loading one.
            map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;

            // The saved bounds are read back through ToString and parsed as JSON, so the stored
            // value has to be a JSON string of a Bounds.
            if (Application.Current.Properties.Keys.Contains("Map_LastCameraBounds"))
            {
                viewModel.CurrentBounds = JsonConvert.DeserializeObject<Bounds>(Application.Current.Properties["Map_LastCameraBounds"].ToString());
            }
            else
            {
                viewModel.CurrentBounds = new Bounds(new Position(-34.5089343231457, 172.638554982841, 0.0),
                                                                        new Position(-34.39680640348, 172.724891267717, 0.0));
            }
            if (Application.Current.Properties.Keys.Contains("Map_LastCameraPosition"))
            {
                var lastCameraPosition = JsonConvert.DeserializeObject<MapPageViewModel.CamPos>(Application.Current.Properties["Map_LastCameraPosition"].ToString());
                // Rebuilds the camera from the saved target and zoom only, so no other stored
                // camera values are applied.
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(lastCameraPosition.Target, lastCameraPosition.Zoom));
            }
            else
            {
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(-34.4528703633129, 172.681723125279, 0.0), 12.3476686477661);
            }

            map.GoogleMapReference.PinClicked += Pin_Clicked;
        }


        /// <summary>
        /// The stored setting is read back from the control after the set, so it matches what the
        /// map actually shows.
        /// </summary>
        private void SetKmButton(bool show)
        {
            // KM
            map.ShowMapKmMarkers = show;
            appSettings.ShowKmMarker = (map.ShowMapKmMarkers);
        }

        private void SetShowMapLegend(bool show)
        {
            // Legend
            map.ShowMapLegend = show;
            appSettings.ShowMapLegend = (map.ShowMapLegend);
        }

        /// <summary>
        /// Applies the path colour override, the line width and the elevation-line flag. An
        /// exception at any step is swallowed, and the steps after it are skipped, including saving
        /// ShowElevationLine.
        /// </summary>
        private void SetElevationLineButton(bool show)
        {

            try
            {
                if (appSettings.PathColorOverride == true)
                {
                    map.DefaultLineColor = (Color.FromHex(appSettings.PathColorHex));
                }
                else
                {
                    map.DefaultLineColor = null;
                }

                map.DefaultLineWidth = appSettings.PathSize;


                // Elevation Line
                map.ShowMapElevationLine = show;
                appSettings.ShowElevationLine = show;
            }
            catch (Exception)
            {

            }
        }

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            //Need to kick off an update on the layout
            if (!NeedsLoading)
            {
                // The pin load starts on the thread pool and is not awaited, so ReloadTracks and
                // ReloadPins run straight away, before LoadPins has finished.
                if (e.PropertyName == "CameraPosition")
                {
                    NeedsLoading = true;
                    _ = Task.Run(async () =>
                    {
                        await LoadPointsAsync();
                    }).ConfigureAwait(false);
                    map.GoogleMapReference.ReloadTracks();
                    map.GoogleMapReference.ReloadPins();
                }
            }


        }

        /// <summary>
        /// If the map has no Region yet, the handler reuses the stored CurrentBounds. Otherwise it
        /// builds new bounds from the region's NearLeft and FarRight corners and stores them for
        /// the next call.
        /// </summary>
        private async void Map_CameraChangedAsync(object sender, CameraIdledEventArgs e)
        {
            if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region == null && viewModel.CurrentBounds != null)
            {
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);
            }
            else if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region != null)
            {
                viewModel.CurrentBounds = new Bounds(map.GoogleMapReference.Region.NearLeft, map.GoogleMapReference.Region.FarRight);
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);
            }

            // Zoom-specific pins reload only when the zoom changes. Moving from zoom 12 to 13 runs
            // ShowPinsZoomAsync, but a pan at zoom 12 only calls ShowPinsByViewAsync above.
            if (viewModel.CameraPosition == null || e.Position.Zoom != viewModel.CameraPosition.Zoom)
            {
                viewModel.CameraPosition = e.Position;
                await viewModel.ShowPinsZoomAsync();
            }
        }

        /// <summary>
        /// Only stores the location; nothing is awaited, so the returned task is already complete.
        /// </summary>
        internal async Task SetLocationAsync(LatLong latLong) {
            _latLong = latLong;
        }




        public Func<double, Color?> ColorBaseValueSelector
        {
            get;
        }



        /// <summary>
        /// Awaits the view model's track load and writes console lines before and after it.
        /// OnAppearing runs it on its own thread.
        /// </summary>
        public async Task LoadTracksAsync()
        {
            System.Console.WriteLine("SlowMethod2 Start");

            await viewModel.LoadTracks();

            System.Console.WriteLine("SlowMethod2 Done");


        }


        /// <summary>
        /// Same as LoadTracksAsync but for pins. Map_PropertyChanged starts it.
        /// </summary>
        public async Task LoadPointsAsync()
        {
            System.Console.WriteLine("SlowMethod2 Start");

            await viewModel.LoadPins();

            System.Console.WriteLine("SlowMethod2 Done");


        }



        /// <summary>
        /// ViewModel_MyEvent calls this from a thread-pool task, so the Tracks assignment is posted
        /// to the main thread.
        /// </summary>
        public void LoadMapData()
        {
            // Track Toggles
            Device.BeginInvokeOnMainThread(() =>
            {
                map.GoogleMapReference.Tracks = viewModel.TrackItems;
            });
        }

        private void ViewModel_MyEvent(string someParameter)
        {
            // "LoadMapData" matches this if and then reaches the chain below as well. It is
            // neither "ShowBottomSheet" nor "123", so it also falls to the final else and redraws
            // pins.
            if (someParameter == "LoadMapData")
            {
                System.Threading.Tasks.Task.Run(() =>
                {

                    LoadMapData();

                });
            }
            // "ShowBottomSheet" does nothing. "123" redraws tracks, and every other message
            // redraws pins on the UI thread.
            if (someParameter == "ShowBottomSheet")
            {
            }


            else if (someParameter == "123")
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    dispTracks();
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    dispPins();
                });
            }
        }


        /// <summary>
        /// Builds one coloured Track per view-model track that has positions, with NewStart set on
        /// each. Tracks with no positions are left out of FullTrailPath but stay in Tracks.
        /// </summary>
        public void dispTracks()
        {
            List<Track> fullTrailPath = new List<Track>();
            List<SKColor> elevationProfile = new List<SKColor>();
            foreach (var track in viewModel.TrackItems)
            {
                if (track.Positions.Count != 0)
                {
                    Track pTrack = new Track();
                    pTrack.NewStart = true;
                    // Each point is coloured by its elevation through GetSpeedColor, which always
                    // returns a value, so .Value cannot throw here.
                    pTrack.Points = track.Positions.Select(x => new PinDescription
                        {
                            Position = new Position(x.Latitude, x.Longitude, x.Elevation),
                            MapPointColor = GetSpeedColor(x.Elevation).Value
                        }).ToArray();
                    // The bounds enclose every point of this track.
                    pTrack.Bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPinDescriptions(pTrack.Points);
                    fullTrailPath.Add(pTrack);


                }
            }


            // FullTrailPath gets the elevation-coloured copies, and Tracks gets the view model's
            // items as they are.
            map.GoogleMapReference.FullTrailPath = fullTrailPath;
            map.GoogleMapReference.Tracks = viewModel.TrackItems;

            // This builds 400 legend colours sampled every 5 units, covering 0 to 1995. The first
            // sample, 0, is raised to 1 by GetSpeedColor.
            for (int i = 0; i < 400; i++)
            {
                // For example, at i = 10 the sample is elevation 50, which becomes GetColor(50,
                // 2000).
                elevationProfile.Add((GetSpeedColor(i * 5).Value).ToSKColor());
            }
            map.ElevationProfile = elevationProfile;

        }

        /// <summary>
        /// Gives the view model's POI items to the map as KM pins and then reloads them.
        /// ViewModel_MyEvent runs it on the main thread.
        /// </summary>
        private void dispPins()
        {
            map.GoogleMapReference.PinsKM = viewModel.POIItems;
            map.ReloadPins();
        }

        /// <summary>
        /// Hands the pin click to the view model with the original sender and arguments.
        /// </summary>
        private void Pin_Clicked(object sender, PinClickedEventArgs e)
        {
            viewModel.PinClicked(sender, e);
        }

        private async Task UpdateTrackStatsAsync(CameraIdledEventArgs e)
        {
            if (e != null && e.Position != null) {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }

        /// <summary>
        /// Each camera-idle event starts a new dedicated thread to run UpdateTrackStatsAsync.
        /// </summary>
        private void GoogleMapReference_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                await UpdateTrackStatsAsync(e);
            })).Start();

        }

        protected override void OnAppearing()
        {
            (((Application.Current.MainPage as MasterDetailPage).Master) as MainPage).UpdateLoginStatus();

            var PaddingHorizontalThickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).VerticalThickness;
            var PaddingBottomThickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).Bottom;
            var PaddingTopThickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top;

            map.GoogleMapReference.UiSettings.RotateGesturesEnabled = false;

            // This runs on every appearance, not only in the constructor, so the current colour
            // setting is read each time the page is shown.
            if (appSettings.PathColorOverride == true)
            {
                map.DefaultLineColor = (Color.FromHex(appSettings.PathColorHex));
            }
            else
            {
                map.DefaultLineColor = null;
            }




            // With a screen height of 800, the half position is 800 / 2 - 60 = 340 and the full
            // position is 800 - 190 = 610.
            yHalfPosition = (App.screenHeight / 2) - 60;
            yFullPosition = App.screenHeight - 190;
            if (Device.RuntimePlatform == Device.iOS)
            {             
                    yFullPosition = App.screenHeight - 190;             
            }
            yZeroPosition = 0;
            // The page starts at the half position, with the index at 1 and the Y value at
            // yHalfPosition.
            currentPosition = 1;
            currentPositionY = yHalfPosition;
            base.OnAppearing();
            if (_initialized == false)
            {
                _initialized = true;
                // Track loading runs on a separate thread and is not awaited, so the rest of the
                // setup goes on while tracks load.
                new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                {
                    await LoadTracksAsync();
                })).Start();

                // This reapplies the map style that was saved last time. ChangeMapTypeAsync saves
                // the code again only if it differs.
                if (Application.Current.Properties.Keys.Contains("Map_LastTileCode"))
                {
                    ChangeMapTypeAsync(Application.Current.Properties["Map_LastTileCode"].ToString());
            }

                viewModel.OnAppearing();

                // Seeds the camera so Map_CameraChangedAsync has a zoom to compare the next idle
                // event against.
                viewModel.CameraPosition = map.GoogleMapReference.CameraPosition;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomControlsEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomGesturesEnabled = true;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
            }
            // The permission check runs again on every appearance, so a change in location
            // permission is picked up when the page is shown again.
            SetLocationSettingsWarning();
        }


        /// <summary>
        /// With location permission, it hides the warning, enables the my-location layer and
        /// button, clears the padding, and tries to get a location: first the last known one, then
        /// a one-second, lowest-accuracy fix. Each failure is caught. Without permission, it shows
        /// the warning and disables both location features.
        /// </summary>
        public async void SetLocationSettingsWarning()
        {

            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() ==
                PermissionStatus.Granted)
            {
                // Permission is granted.
                map.ShowLocationStatus = false;
                map.GoogleMapReference.MyLocationEnabled = true;
                map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = true;
                map.Padding = new Thickness(0, 0, 0, 0);
                Location userCurrentLocation = null;
                try
                {
                    userCurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (FeatureNotSupportedException)
                {
                    // Handle not supported on device exception
                }
                catch (FeatureNotEnabledException)
                {
                    // Handle not enabled on device exception
                }
                catch (PermissionException)
                {
                    // Handle permission exception
                }
                catch (Exception)
                {
                    // Unable to get location
                }

                if (userCurrentLocation == null)
                {
                    try
                    {
                        // Only tried when the cache gave no location, and the short timeout keeps
                        // the wait brief.
                        userCurrentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.Lowest,
                            Timeout = TimeSpan.FromSeconds(1)
                        });
                    }
                    catch (FeatureNotSupportedException)
                    {
                        // Handle not supported on device exception
                    }
                    catch (FeatureNotEnabledException)
                    {
                        // Handle not enabled on device exception
                    }
                    catch (PermissionException)
                    {
                        // Handle permission exception
                    }
                    catch (Exception)
                    {
                        // Unable to get location
                    }
                }
            }
            else
            {
                map.ShowLocationStatus = true;
                map.GoogleMapReference.MyLocationEnabled = false;
                map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            }
        }


        /// <summary>
        /// An empty code is ignored. Google codes set the base MapType, the two NZLinz codes add a
        /// URL tile layer, and any other code becomes a tile layer whose images GetImage fetches.
        /// The code is then saved under Map_LastTileCode.
        /// </summary>
        private async void ChangeMapTypeAsync(string SelectedMapType)
        {
            if (SelectedMapType != "")
            {
                // Starting from no tile layers means each call leaves at most one tile layer added
                // by this method, and none for the Google codes.
                map.GoogleMapReference.TileLayers.Clear();
                if (objTile != null)
                {
                    map.GoogleMapReference.TileLayers.Remove(objTile);
                    objTile = null;
                }

                switch (SelectedMapType)
                {
                    case "GoogleStreet":
                        map.GoogleMapReference.MapType = MapType.Street;
                        break;

                    case "GoogleTerrain":
                        map.GoogleMapReference.MapType = MapType.Terrain;
                        break;

                    case "GoogleSatellite":
                        map.GoogleMapReference.MapType = MapType.Satellite;
                        break;

                    case "NZLinzTopo50OnLine":
                        map.GoogleMapReference.TileLayers.Clear();
                        // Each URI is built from the tile coordinates in {z}/{x}/{y} order, with
                        // 256-pixel tiles.
                        objTile = TileLayer.FromTileUri(
                       (x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/layer=767,style=auto/{z}/{x}/{y}.png"),
                        256);

                        // The default case below uses the same tag.
                        objTile.Tag = "ORMTILE2";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;

                    case "NZLinzAerial":

                        if (objTile != null)
                        {
                            map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }
                        map.GoogleMapReference.TileLayers.Clear();

                        objTile = TileLayer.FromTileUri(
                        (x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/set=2/EPSG:3857/{z}/{x}/{y}.png"),
                        256);

                        objTile.Tag = "ORMTILE3";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;

                    default:
                        map.GoogleMapReference.TileLayers.Clear();
                        if (objTile != null)
                        {
                            map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }
                        // The selected code is passed through to GetImage for every tile, so any
                        // code that isn't matched above reaches the image service.
                        objTile = TileLayer.FromAsyncImage(
                        (x, y, zoom) => GetImage(SelectedMapType, x, y, zoom),
                        256);
                        objTile.Tag = "ORMTILE2";
                        map.GoogleMapReference.TileLayers.Add(objTile);
                        break;
                }

                // The first selection creates the key. After that the code is written and saved
                // with SavePropertiesAsync only when it changes.
                if (Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    if (Application.Current.Properties["Map_LastTileCode"].ToString() != SelectedMapType)
                    {
                        Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                        await Application.Current.SavePropertiesAsync();
                    }
                }
                else
                {
                    Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                    await Application.Current.SavePropertiesAsync();
                }
            }
        }

        /// <summary>
        /// Resolves IImageResizer on every call and returns the tile bytes it gives for the code
        /// and the x, y, z coordinates.
        /// </summary>
        private static async Task<byte[]> GetImage(string tileType, int x, int y, int z)
        {
            // Call the DependencyService to get the map tile image at position X, Y and Z
            return await DependencyService.Get<IImageResizer>().GetMapTile(tileType, x, y, z);
        }
    

        /// <summary>
        /// Builds a survey entry with UTC timestamps, the device platform, MapVersion 4, the app
        /// version and the stored user id. L_DT comes from a separate UtcNow call, so it can differ
        /// slightly from CreatedAt.
        /// </summary>
        private async Task SaveEntryAsync()
        {
            UserTrailMaintenanceSurveyEntity entry = new UserTrailMaintenanceSurveyEntity { 
                CreatedAt = DateTime.UtcNow,
                EventAt = DateTime.UtcNow,
                DevicePlatform = DeviceInfo.Platform.ToString(),
                Processsed = false,
                MapVersion = 4,
                CurrentVersion = VersionTracking.CurrentVersion
            };

            entry.L_DT = DateTime.UtcNow;
            entry.U_Id = appSettings.U_ID;
            if (_trailService != null)
            {
                // The location string is filled in only when the trail service was resolved.
                entry.L_Loc = await _trailService.GetLocString(false);
            }
        }

        private void cmdReset_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs as an async void event handler, so the alert and the save happen after the click
        /// handler has returned.
        /// </summary>
        protected async void cmdSubmit_ClickedAsync(object sender, EventArgs e)
        {
            // The alert is shown, and nothing saved, while a picker has no choice.
            if (pkrAssetItem.SelectedIndex < 0 || picker3.SelectedIndex < 0 || picker4.SelectedIndex < 0)
            {
                await DisplayAlert("Missing Data", "Please enter data for each field", "Cancel");
                return;
            }

            await SaveEntryAsync();
        }


        /// <summary>
        /// Clamps values below 1 up to 1, so -20 and 0.5 are both treated as 1, then asks
        /// HumanEffortComputer.BySpeed for a colour with 2000 as the second argument. The legend's
        /// highest sample, 1995, stays below that.
        /// </summary>
        internal static Color? GetSpeedColor(double point)
        {
            if (point < 1)
                point = 1;

            return MapPage.HumanEffortComputer.BySpeed.GetColor((point), 2000);
        }
    }
}
