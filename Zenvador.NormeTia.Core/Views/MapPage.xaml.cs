/*
 * Shows a map page that wires the map control's camera, pin and property events to a
 * MapPageViewModel, and restores the last camera bounds, camera position and tile type from the
 * application's persisted Properties. The view model signals work through MyEvent with a string
 * code. dispTracks colours every track point by elevation on a worker thread, and dispPins hands
 * over pins; both then assign their results to the map on the main thread. The km-marker,
 * elevation-line and legend toggles write both to the map control and to AppSettingsStore, so the
 * choice carries over to the next start. Each camera-idle event recomputes the visible bounds and
 * asks the view model for the pins of that view and zoom.
 */
using Autofac;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.ViewModels;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTia.Core.Skia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and also used as the BindingContext, so the XAML bindings and
        /// this code-behind share one view model instance.
        /// </summary>
        private MapPageViewModel viewModel;
        /// <summary>
        /// Bottom padding applied when the view model raises "ShowBottomSheet". It is 0 until
        /// OnAppearing sets it to half the screen height minus 60, for example 340 on an 800-unit
        /// screen.
        /// </summary>
        private double yHalfPosition;
        private double yFullPosition;
        private double yZeroPosition;
        private int currentPosition;
        private double currentPositionY;
        private bool up = false;
        private bool down = false;
        private bool isTurnY = false;
        private double valueY = 0;
        private double y = 0;
        /// <summary>
        /// The one custom tile layer added by ChangeMapTypeAsync. It is null while a built-in map
        /// type is shown.
        /// </summary>
        private TileLayer objTile;
        /// <summary>
        /// Guards the one-time work in OnAppearing, so tracks load and the saved tile type is
        /// restored only on the first appearance.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Set to true on the first CameraPosition change. Nothing in this class sets it back to
        /// false, so the load in Map_PropertyChanged runs at most once per page instance.
        /// </summary>
        public bool NeedsLoading { get; private set; }
        private bool _showTopo { get; set; }
        private bool _showLocationStats { get; set; }
        /// <summary>
        /// Source and sink for the toggle states, the path colour and width, and the user id sent
        /// with analytics events.
        /// </summary>
        private AppSettingsStore appSettings = new AppSettingsStore();

        public MapPage()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // The view model is bound before InitializeComponent, so bindings resolve against it
            // as soon as the XAML is built.
            BindingContext = viewModel = new MapPageViewModel();
            InitializeComponent();
            // Must follow InitializeComponent, because the map field is created by the XAML.
            viewModel.Map = map.GoogleMapReference;
            viewModel.MyEvent += ViewModel_MyEvent;
            map.GoogleMapReference.PropertyChanged += Map_PropertyChanged;
            map.GoogleMapReference.CameraIdled += GoogleMapReference_CameraIdled;
            // Each setter writes its value back to appSettings, so passing the stored value here
            // leaves the stored settings unchanged.
            SetElevationLineButton(appSettings.ShowElevationLine);
            SetKmButton(appSettings.ShowKmMarker);
            SetShowMapLegend(appSettings.ShowMapLegend);
            SetLocationSettingsWarning();

            // A MapListItem sends "mapType" with a tile code. The page switches tiles and then
            // pops the top page of the detail navigation stack, which closes the picker pushed by
            // OnMapTypeTapped.
            Xamarin.Forms.MessagingCenter.Subscribe<ViewModels.MapListItem, string>(this, "mapType", (sender, arg) =>
            {
                ChangeMapTypeAsync(arg);
                (((Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage)).PopAsync();
            }, null);
            // Removing before adding keeps a single subscription, since the constructor,
            // OnAppearing and OnResume all attach this same handler.
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;
            // The bounds are stored as JSON. When no value is saved, a fixed default box is used,
            // and Map_CameraChangedAsync reuses it while the map has no Region yet.
            if (Xamarin.Forms.Application.Current.Properties.Keys.Contains("Map_LastCameraBounds"))
            {
                // set initial camera position based on last time opening
                viewModel.CurrentBounds = JsonConvert.DeserializeObject<Bounds>(Xamarin.Forms.Application.Current.Properties["Map_LastCameraBounds"].ToString());
            }
            else
            {
                viewModel.CurrentBounds = new Bounds(new Position(-34.5089343231457, 172.638554982841), new Position(-34.39680640348, 172.724891267717));
            }

            // Restores the saved target and zoom from the JSON CamPos. On first run a fixed
            // position and zoom are used instead.
            if (Xamarin.Forms.Application.Current.Properties.Keys.Contains("Map_LastCameraPosition"))
            {
                // set initial camera position based on last time opening
                Zenvador.NormeTia.Core.ViewModels.MapPageViewModel.CamPos lastCameraPosition = JsonConvert.DeserializeObject<Zenvador.NormeTia.Core.ViewModels.MapPageViewModel.CamPos>(Xamarin.Forms.Application.Current.Properties["Map_LastCameraPosition"].ToString());
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(lastCameraPosition.Target, lastCameraPosition.Zoom));
            }
            else
            {
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(-34.4528703633129, 172.681723125279),12.3476686477661);

            }

            map.GoogleMapReference.PinClicked += Pin_Clicked;
        }


        /// <summary>
        /// Runs on a worker thread started from ViewModel_MyEvent for the code "123". It builds one
        /// Track per polyline and makes all map assignments on the main thread.
        /// </summary>
        public void dispTracks()
        {
            List<Xamarin.Forms.GoogleMaps.Track> fullTrailPath = new List<Xamarin.Forms.GoogleMaps.Track>();
            List<SKColor> elevationProfile = new List<SKColor>();
            foreach (Polyline track in viewModel.TrackItems)
            {                if (track.Positions.Count == 0) continue;
                Xamarin.Forms.GoogleMaps.Track pTrack = new Xamarin.Forms.GoogleMaps.Track();
                pTrack.NewStart = true;
                // Each point is coloured by its own elevation through GetSpeedColor, and the
                // Elevation value is also kept on the Position for later use by the map.
                pTrack.Points = track.Positions.Select(x => new Xamarin.Forms.GoogleMaps.PinDescription() { Position = new Position(x.Latitude, x.Longitude, x.Elevation), MapPointColor = GetSpeedColor(x.Elevation).Value }).ToArray();
                // The bounds are derived from the coloured points themselves, not taken from the
                // source polyline.
                pTrack.Bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPinDescriptions(pTrack.Points);
                fullTrailPath.Add(pTrack);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                map.GoogleMapReference.FullTrailPath = fullTrailPath;
                map.GoogleMapReference.Tracks = viewModel.TrackItems;
            });

            // Builds a 400-step palette with each step 5 units apart, so it covers inputs 0 to
            // 1995; step 0 passes 0 to GetSpeedColor, which raises it to 1.
            for (int i = 0; i < 400; i++)
            {
                // Entry i is the colour for input i*5. For example, entry 100 holds the colour for
                // 500, obtained through BySpeed.GetColor(500, 2000).
                elevationProfile.Add(GetSpeedColor(i * 5).Value.ToSKColor());
            }

            Device.BeginInvokeOnMainThread(() => map.ElevationProfile = elevationProfile);
        }

        /// <summary>
        /// Reacts only to the first CameraPosition change. It starts a background pin load and
        /// immediately reloads tracks and pins with whatever data is present, without waiting for
        /// that load.
        /// </summary>
        private void Map_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (NeedsLoading == false && e.PropertyName == "CameraPosition")
            {
                NeedsLoading = true;
                // Fire-and-forget. The returned task is not awaited, so this handler returns at
                // once.
                Task.Run(async () => { await LoadPointsAsync(); }).ConfigureAwait(false);
                map.GoogleMapReference.ReloadTracks();
                map.GoogleMapReference.ReloadPins();
            }
        }

        public Func<double, Xamarin.Forms.Color?> ColorBaseValueSelector { get; }

        public async Task LoadTracksAsync()
        {
            System.Console.WriteLine("SlowMethod2 Start");
            await viewModel.LoadTracks();
            System.Console.WriteLine("SlowMethod2 Done");
        }

        public async Task LoadPointsAsync()
        {
            System.Console.WriteLine("SlowMethod2 Start");
            await viewModel.LoadPins();
            System.Console.WriteLine("SlowMethod2 Done");
        }

        /// <summary>
        /// Marshals the assignment to the main thread, which allows it to be called from the
        /// Task.Run in ViewModel_MyEvent.
        /// </summary>
        public void LoadMapData()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                map.GoogleMapReference.Tracks = viewModel.TrackItems;
            });
        }

        /// <summary>
        /// Dispatches on the code string. "ShowBottomSheet" only sets padding and returns. "123"
        /// starts dispTracks on a new thread. Every other code, including "LoadMapData" (which does
        /// not return after its Task.Run), falls to the else branch and also starts dispPins.
        /// </summary>
        private void ViewModel_MyEvent(string someParameter)
        {
            if (someParameter == "LoadMapData")
            {
                Task.Run(() =>
                {
                    LoadMapData();
                });
            }

            if (someParameter == "ShowBottomSheet")
            {
                map.Padding = new Thickness(0, 0, 0, yHalfPosition);
                return;
            }

            if (someParameter == "123")
            {
                Thread t = new Thread(new ThreadStart(() => 
                {
                    dispTracks();
                }));
                t.Start();
            }
            else
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    dispPins();
                }));
                t.Start();
            }
        }

        /// <summary>
        /// Assigns the view model's POIItems as the km pins and reloads pins, all on the main
        /// thread, since it is called from a worker thread.
        /// </summary>
        private void dispPins()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                map.GoogleMapReference.PinsKM = viewModel.POIItems;
                map.ReloadPins();
            });
        }

        void Pin_Clicked(object sender, PinClickedEventArgs e)
        {
            viewModel.PinClicked(sender, e);
        }

        private void GoogleMapReference_CameraIdled(object sender, CameraIdledEventArgs e)
        {

        }

        /// <summary>
        /// Runs on every appearance. Per-visit state is reset first, then one-time initialisation
        /// runs, guarded by _initialized.
        /// </summary>
        protected override void OnAppearing()
        {
            (((Application.Current.MainPage as MasterDetailPage).Master as MainPage)).UpdateLoginStatus();

            var v = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).VerticalThickness;
            var bottm = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).Bottom;
            var top = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top;
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;
            map.GoogleMapReference.UiSettings.RotateGesturesEnabled = false;
            // Applies the same path colour rule as SetElevationLineButton, so a colour changed in
            // settings shows on return to the page.
            if (appSettings.PathColorOverride)
            {
                map.DefaultLineColor = Xamarin.Forms.Color.FromHex(appSettings.PathColorHex);
            }
            else
            {
                map.DefaultLineColor = null;
            }

            base.OnAppearing();

            // For an 800-unit screen, this gives a half position of 340 and a full position of
            // 610.
            yHalfPosition = App.screenHeight / 2 - 60;
            yFullPosition = App.screenHeight - 190;

            if (Device.RuntimePlatform == Device.iOS)
            {
                yFullPosition = App.screenHeight - 190;
            }

            yZeroPosition = 0;
            currentPosition = 1;
            currentPositionY = yHalfPosition;
            map.Padding = new Thickness(0, 0, 0, 0);
            SetElevationLineButton(appSettings.ShowElevationLine);
            SetShowMapLegend(appSettings.ShowMapLegend);
            SetKmButton(appSettings.ShowKmMarker);

            if (!_initialized)
            {
                _initialized = true;
                // The track load is started and not awaited, so the rest of this block runs while
                // tracks are still loading.
                Thread t = new Thread(new ThreadStart(async () =>
                {
                    await LoadTracksAsync();
                }));
                t.Start();

                // Restores the tile type chosen last time; the value is written by
                // ChangeMapTypeAsync.
                if (Xamarin.Forms.Application.Current.Properties.Keys.Contains("Map_LastTileCode"))
                {
                    ChangeMapTypeAsync(Xamarin.Forms.Application.Current.Properties["Map_LastTileCode"].ToString());
                }

                viewModel.OnAppearing();
                // Seeds the view model's camera position, which Map_CameraChangedAsync compares
                // zoom levels against.
                viewModel.CameraPosition = map.GoogleMapReference.CameraPosition;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomControlsEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomGesturesEnabled = true;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
            }

            SetLocationSettingsWarning();
        }

        /// <summary>
        /// Turns off my-location. It saves the camera through the view model and detaches the
        /// camera-idle handler only when the target lies inside the fixed box. This box has a
        /// different second corner from the one checked in OnDisappearing.
        /// </summary>
        public async Task OnSaveSettings()
        {
            map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            map.GoogleMapReference.MyLocationEnabled = false;

            if (map.GoogleMapReference.CameraPosition.Target.IsWithin(new Position(-47.800326, 161.754462), new Position(-37.7723521, 176.870689)))
            {
                await viewModel.OnSaveSettings(map.GoogleMapReference.CameraPosition);
                map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;

            }
        }

        /// <summary>
        /// Requests permission only when it is not already granted, then refreshes the location UI
        /// from the resulting status. It returns true whatever the outcome.
        /// </summary>
        public async Task<bool> EnableLocationServicesAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            SetLocationSettingsWarning();
            return true;
        }

        /// <summary>
        /// Declared async void, so callers such as the constructor and OnResume cannot await it.
        /// With permission, it hides the prompt button and top sheet and enables my-location.
        /// Without permission, it shows them and disables my-location.
        /// </summary>
        public async void SetLocationSettingsWarning()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            Xamarin.Essentials.Location data = null;
            if (status == PermissionStatus.Granted)
            {
                ShowLocationButton.IsVisible = false;
                topSheet.IsVisible = false;
                map.ShowLocationStatus = false;
                map.GoogleMapReference.MyLocationEnabled = true;
                map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = true;
                map.Padding = new Thickness(0, 0, 0, 0);
                try
                {
                    // Tries the cached fix first and falls back to a fresh one below. Any
                    // exception leaves data null and does not change the UI state already set
                    // above.
                    data = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (FeatureNotSupportedException ffsEx)
                {
                    // Handle not supported on device exception
                }
                catch (FeatureNotEnabledException fneEx)
                {
                    // Handle not enabled on device exception
                }
                catch (PermissionException pEx)
                {
                    // Handle permission exception
                }
                catch (Exception ex)
                {
                    // Unable to get location
                }

                if (data == null)
                    try
                    {
                        // The timeout is TimeSpan(days 0, hours 0, minutes 0, seconds 1, ms 0),
                        // which is one second.
                        data = await Geolocation.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.Default, Timeout = new TimeSpan(0, 0, 0, 1, 0) });
                    }
                    catch (Exception ex)
                    {
                    }
            }
            else
            {
                ShowLocationButton.IsVisible = true;
                topSheet.IsVisible = true;
                map.ShowLocationStatus = false;
                map.GoogleMapReference.MyLocationEnabled = false;
                map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            }
        }

        void OnLocationTapped(object sender, EventArgs args)
        {
            // The returned task is not awaited, so the tap handler returns while the permission
            // prompt is still open.
            EnableLocationServicesAsync();
        }

        void OnKmTapped(object sender, EventArgs args)
        {
            // Toggles by negating the map's current state, so the map control, not appSettings, is
            // the source of truth.
            SetKmButton(!map.ShowMapKmMarkers);
        }

        void OnElevationTapped(object sender, EventArgs args)
        {
            try
            {
                SetElevationLineButton(!map.ShowMapElevationLine);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void OnShowMapLegend(object sender, EventArgs args)
        {
            SetShowMapLegend(!map.ShowMapLegend);
        }

        /// <summary>
        /// The stored setting is read back from the map after assignment. The icon is white when
        /// markers are shown and black when hidden.
        /// </summary>
        private void SetKmButton(bool show)
        {
            map.ShowMapKmMarkers = show;
            appSettings.ShowKmMarker = map.ShowMapKmMarkers;
            if (map.ShowMapKmMarkers)
            {
                ShowKmButtonFIS.Color = Xamarin.Forms.Color.White;
            }
            else
            {
                ShowKmButtonFIS.Color = Xamarin.Forms.Color.Black;
            }
        }


        /// <summary>
        /// Follows the same pattern as SetKmButton: the map state is saved to appSettings and
        /// reflected in the icon colour.
        /// </summary>
        private void SetShowMapLegend(bool show)
        {
            map.ShowMapLegend = show;
            appSettings.ShowMapLegend = map.ShowMapLegend;
            if (map.ShowMapLegend)
            {
                ShowMapLegendButtonFIS.Color = Xamarin.Forms.Color.White;
            }
            else
            {
                ShowMapLegendButtonFIS.Color = Xamarin.Forms.Color.Black;
            }
        }

        /// <summary>
        /// Set the elevation line indicator
        /// </summary>
        /// <param name="show">true or false</param>
        private void SetElevationLineButton(bool show){try
            {
                // Reapplies the path colour and width on every toggle, so changes made in settings
                // take effect the next time the line is toggled.
                if (appSettings.PathColorOverride)
                {
                    map.DefaultLineColor = Xamarin.Forms.Color.FromHex(appSettings.PathColorHex);
                }
                else
                {
                    map.DefaultLineColor = null;
                }

                map.DefaultLineWidth = appSettings.PathSize;
                map.ShowMapElevationLine = show;
                // Unlike the other toggles, the value is stored directly from the parameter rather
                // than read back from the map.
                appSettings.ShowElevationLine = show;
                if (map.ShowMapElevationLine)
                {
                    ShowElevationButtonFIS.Color = Xamarin.Forms.Color.White;
                }
                else
                {
                    ShowElevationButtonFIS.Color = Xamarin.Forms.Color.Black;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the flyout, logs a page-change analytics event with the page name and user id,
        /// and pushes MapTypePage. The picker's "mapType" message, handled in the constructor,
        /// later pops it.
        /// </summary>
        void OnMapTypeTapped(object sender, EventArgs args)
        {try
            {
                var mainPage = Xamarin.Forms.Application.Current.MainPage as MasterDetailPage;
                var navPage = mainPage.Detail as NavigationPage;
                mainPage.IsPresented = false;
        Analytics.TrackEvent("Page Change", new Dictionary<string, string> { { "Page", "MapTypePage" }, { "UID", appSettings.U_ID } });
                // The push is not awaited, so the handler returns before navigation completes.
                navPage.PushAsync(new MapTypePage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same close, log and push sequence as OnMapTypeTapped, for SettingsPage.
        /// </summary>
        void OnSettingsTapped(object sender, EventArgs args)
        {try
            {
                var mainPage = Xamarin.Forms.Application.Current.MainPage as MasterDetailPage;
                var navPage = mainPage.Detail as NavigationPage;
                mainPage.IsPresented = false;
        Analytics.TrackEvent("Page Change", new Dictionary<string, string> { { "Page", "SettingsPage" }, { "UID", appSettings.U_ID } });
                navPage.PushAsync(new SettingsPage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reattaches the camera-idle handler that OnDisappearing and OnSaveSettings remove, and
        /// rechecks the location permission after returning to the app.
        /// </summary>
        public void OnResume()
        {
            if (map != null)
            {
                SetLocationSettingsWarning();
                map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
                map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;
            }
        }

        /// <summary>
        /// Turns off my-location, saves the camera through the view model only when the target is
        /// inside the fixed box, and then detaches the camera-idle handler after that save
        /// completes.
        /// </summary>
        protected override async void OnDisappearing()
        {
            map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            map.GoogleMapReference.MyLocationEnabled = false;

            if (map.GoogleMapReference.CameraPosition.Target.IsWithin(new Position(-47.800326, 161.754462), new Position(-31.371635, 175.231509)))
            {
                await viewModel.OnDisappearing(map.GoogleMapReference.CameraPosition);
            }

            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
        }

        /// <summary>
        /// Maps the chosen label to a tile code for ChangeMapTypeAsync. For example, "NZ Topo"
        /// becomes "NZLinzTopo50", which matches none of ChangeMapTypeAsync's named cases, so its
        /// tiles are served through GetImage.
        /// </summary>
        private async void BtnMapType_Clicked()
        {
            try
            {
                string action = await DisplayActionSheet("Map Types: Select Map", null, null, "NZ Topo", "NZ Topo (online only)", "NZ Aerial (online only)", "Google Maps (online only)", "Google Satellite (online only)", "Google Terrain (online only)");

                string selectedItem = "";
                switch (action)
                {
                    case "Google Maps (online only)":
                        selectedItem = "GoogleStreet";
                        break;
                    case "Google Terrain (online only)":
                        selectedItem = "GoogleTerrain";
                        break;
                    case "Google Satellite (online only)":
                        selectedItem = "GoogleSatellite";
                        break;
                    case "NZ Topo (online only)":
                        selectedItem = "NZLinzTopo50OnLine";
                        break;
                    case "NZ Topo":
                        selectedItem = "NZLinzTopo50";
                        break;
                    case "NZ Aerial (online only)":
                        selectedItem = "NZLinzAerial";
                        break;
                    // A dismissed sheet leaves the map as it is.
                    default:
                        selectedItem = "";
                        break;
                }

                ChangeMapTypeAsync(selectedItem);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty code does nothing. Otherwise it clears every tile layer and then installs one
        /// source. The three Google codes switch the built-in MapType. The two online codes add a
        /// URI tile layer. Any other code adds an async image layer fed by GetImage. Custom layers
        /// leave MapType as it was.
        /// </summary>
        private async void ChangeMapTypeAsync( string SelectedMapType)
        {
            if (SelectedMapType != "")
            {
                map.GoogleMapReference.TileLayers.Clear();
                if (objTile != null)
                {
                    map.GoogleMapReference.TileLayers.Remove(objTile);
                    objTile = null;
                }

                switch (SelectedMapType)
                {
                    case "GoogleStreet":
                        map.GoogleMapReference.TileLayers.Clear();
                        map.GoogleMapReference.MapType = MapType.Street;
                        break;
                    case "GoogleTerrain":
                        map.GoogleMapReference.TileLayers.Clear();
                        map.GoogleMapReference.MapType = MapType.Terrain;
                        break;
                    case "GoogleSatellite":
                        map.GoogleMapReference.TileLayers.Clear();
                        map.GoogleMapReference.MapType = MapType.Satellite;
                        break;
                    case "NZLinzTopo50OnLine":
                        {
                            map.GoogleMapReference.TileLayers.Clear();
                            // The URI template fills in zoom, column and row for each request, and
                            // 256 is the tile edge length in pixels.
                            objTile = TileLayer.FromTileUri((x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/layer=767,style=auto/{z}/{x}/{y}.png"),
                               256);
                            objTile.Tag = "ORMTILE2";
                            map.GoogleMapReference.TileLayers.Add(objTile);
                            
                            break;
                        }
                    case "NZLinzAerial":
                        {
                            if (objTile != null)
                            {
                                map.GoogleMapReference.TileLayers.Remove(objTile);
                                objTile = null;
                            }
                            map.GoogleMapReference.TileLayers.Clear();
                            objTile = TileLayer.FromTileUri((x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/set=2/EPSG:3857/{z}/{x}/{y}.png"),
                               256);
                            objTile.Tag = "ORMTILE3";
                            map.GoogleMapReference.TileLayers.Add(objTile);
                            break;

                        }
                    default:
                        {
                            map.GoogleMapReference.TileLayers.Clear();
                            if (objTile != null)
                            {
                                map.GoogleMapReference.TileLayers.Remove(objTile);
                                objTile = null;
                            }
                            // The selected code is captured by the lambda, so every tile request
                            // for this layer passes it on to the platform image service.
                            objTile = TileLayer.FromAsyncImage((x, y, zoom) => GetImage(SelectedMapType, x, y, zoom),
                              256);
                            objTile.Tag = "ORMTILE2";

                            map.GoogleMapReference.TileLayers.Add(objTile);
                        }
                        break;
                }


                // Skips the write when the stored code already matches, so only an actual change
                // triggers SavePropertiesAsync.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    if (Xamarin.Forms.Application.Current.Properties["Map_LastTileCode"].ToString() != SelectedMapType)
                    {
                        Xamarin.Forms.Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    }
                }
                else
                {
                    Xamarin.Forms.Application.Current.Properties["Map_LastTileCode"] = SelectedMapType;
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
            }

        }

        /// <summary>
        /// Resolves the platform IImageResizer through DependencyService on each tile request and
        /// returns the tile bytes it produces.
        /// </summary>
        private static async Task<byte[]> GetImage(string tileType, int x, int y, int z)
        {
            return await DependencyService.Get<Interfaces.IImageResizer>().GetMapTile(tileType, x, y, z);
        }


        /// <summary>
        /// When the map has no Region yet, the last known CurrentBounds are reused. Otherwise the
        /// bounds are rebuilt from the Region's NearLeft and FarRight corners and stored. A zoom
        /// change, for example 12 to 13, also runs ShowPinsZoomAsync, while a pan at the same zoom
        /// only runs ShowPinsByViewAsync.
        /// </summary>
        async void Map_CameraChangedAsync(object sender, CameraIdledEventArgs e)
        {
            if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region == null && viewModel.CurrentBounds != null)
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);
            else if (map.GoogleMapReference.CameraPosition != null && map.GoogleMapReference.Region != null)
            {
                viewModel.CurrentBounds = new Bounds(map.GoogleMapReference.Region.NearLeft, map.GoogleMapReference.Region.FarRight);
                await viewModel.ShowPinsByViewAsync(viewModel.CurrentBounds, e.Position.Zoom);
            }
            // On the first idle event, or when OnAppearing has not seeded CameraPosition, the null
            // check makes the zoom branch run.
            if (viewModel.CameraPosition == null || e.Position.Zoom != viewModel.CameraPosition.Zoom)
            {
                viewModel.CameraPosition = e.Position;
                await viewModel.ShowPinsZoomAsync();
            }
        }

        /// <summary>
        /// Holds two EffortComputer instances with identical six-span tables; they differ only in
        /// the last constructor argument, 180 and 2000.
        /// </summary>
        public static class HumanEffortComputer
        {
            public static EffortComputer ByHeartBeat
            {
                get;
            }

            public static EffortComputer BySpeed
            {
                get;
            }

            /// <summary>
            /// Runs on first access and reads colours from the application resources, so those must
            /// already be loaded. A missing key makes GetResourceColor throw, which surfaces to the
            /// caller as a TypeInitializationException.
            /// </summary>
            static HumanEffortComputer()
            {
                ByHeartBeat = new EffortComputer
                (
                    new List<EffortSpan>
                    {
                        new EffortSpan(0f, ResourcesHelper.GetResourceColor("ColorEffortUnknown"), "UNKNOWN"),
                        new EffortSpan(0.30f, ResourcesHelper.GetResourceColor("ColorEffortLightest"), "VERY LIGHT"),
                        new EffortSpan(0.60f, ResourcesHelper.GetResourceColor("ColorEffortLight"), "GENTLE"),
                        new EffortSpan(0.70f, ResourcesHelper.GetResourceColor("ColorEffortAerobic"), "AEROBIC"),
                        new EffortSpan(0.80f, ResourcesHelper.GetResourceColor("ColorEffortAnaerobic"), "ANAEROBIC"),
                        new EffortSpan(0.90f, ResourcesHelper.GetResourceColor("ColorEffortMax"), "MAX")
                    },
                    180
                );

                BySpeed = new EffortComputer
                (
                    new List<EffortSpan>
                    {
                        new EffortSpan(0f, ResourcesHelper.GetResourceColor("ColorEffortUnknown"), "UNKNOWN"),
                        new EffortSpan(0.30f, ResourcesHelper.GetResourceColor("ColorEffortLightest"), "VERY LIGHT"),
                        new EffortSpan(0.60f, ResourcesHelper.GetResourceColor("ColorEffortLight"), "GENTLE"),
                        new EffortSpan(0.70f, ResourcesHelper.GetResourceColor("ColorEffortAerobic"), "AEROBIC"),
                        new EffortSpan(0.80f, ResourcesHelper.GetResourceColor("ColorEffortAnaerobic"), "ANAEROBIC"),
                        new EffortSpan(0.90f, ResourcesHelper.GetResourceColor("ColorEffortMax"), "MAX")
                    },
                    2000d
                );
            }
        }
        public static class ResourcesHelper
        {
            /// <summary>
            /// Looks the key up in the application-level resources only. A missing key throws
            /// InvalidOperationException, and a value that is not a Color throws
            /// InvalidCastException at the cast.
            /// </summary>
            public static Color GetResourceColor(string key)
            {
                if (Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out object result))
                {
                    return (Color)result;
                }
                throw new InvalidOperationException($"key {key} not found in the resource dictionary");
            }
        }
        /// <summary>
        /// Raises any input below 1 up to 1, so 0, 0.4 and negative values all give the colour for
        /// 1. The value then goes to BySpeed.GetColor with 2000 as its second argument.
        /// </summary>
        internal static Xamarin.Forms.Color? GetSpeedColor(double point)
        {
            if (point < 1)
            {
                point = 1;
            }
            return HumanEffortComputer.BySpeed.GetColor(point, 2000);
        }
        /// <summary>
        /// Behaves the same as OnLocationTapped: the permission flow starts without being awaited.
        /// </summary>
        void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            EnableLocationServicesAsync();
        }
    }

}
