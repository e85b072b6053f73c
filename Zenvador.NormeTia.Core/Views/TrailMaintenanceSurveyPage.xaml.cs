/*
 * Shows a Google map with tracks, pins and a draggable bottom sheet, and keeps the map's display
 * options in step with stored app settings. The constructor binds a MapPageViewModel, restores the
 * last camera bounds and position from Application.Current.Properties, and wires map and
 * view-model events. The view model then drives drawing through ViewModel_MyEvent, which posts
 * dispTracks or dispPins to the UI thread. OnAppearing computes the sheet's half and full heights
 * from App.screenHeight, and the pan handler uses them with currentPosition and currentPositionY
 * to snap the sheet between closed, half and full. OnSaveSettings and OnDisappearing turn off
 * location display and pass the camera position to the view model when it lies inside a fixed
 * rectangle.
 */
using Zenvador.NormeTia.Core.ViewModels;
using NormeTia.Core.Skia.Presentation.Views.MapHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using static Microsoft.AppCenter.Analytics.Analytics;
using Zenvador.NormeTia.Core.Helpers;
using Xamarin.Essentials;
using SkiaSharp;
using Syncfusion.SfChart.XForms;
using Newtonsoft.Json;
using Device = Xamarin.Forms.Device;
using SkiaSharp.Views.Forms;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailMaintenanceSurveyPage : ContentPage
    {
        /// <summary>
        /// The same instance is the page's BindingContext, so XAML bindings and the code here act
        /// on one view model.
        /// </summary>
        MapPageViewModel viewModel;
        private double yHalfPosition = 0; //Half BottomSheet Y position
        private double yFullPosition = 0; //Full Height BottomSheet Y position
        private double yZeroPosition = 0; //Zero Height BottomSheet Y position
        //currentPosition -Shows the info for the current position , 0=closed, 1 = half, 2= full,
        private int currentPosition = 0; 
        //the current position value of the bottom sheet 
        private double currentPositionY = 0;
        //Pan tuen up
        bool up = false;
        //Pan tuen Down
        bool down = false;
        //Turn the Pan
        bool isTurnY = false;
        //Pan TotalY value
        double valueY = 0;
        //Orignal Bottom Sheet Y position
        double y = 0;
        private TileLayer objTile;
        private bool _initialized;
        public bool NeedsLoading { get; private set; }
        private bool _showTopo { get; set; }
        private bool _showLocationStats { get; set; }

        /// <summary>
        /// Settings are read in the constructor and OnAppearing, and written back by the
        /// Set...Button and SetShowMapLegend methods whenever a toggle changes.
        /// </summary>
        AppSettingsStore appSettings = new AppSettingsStore();
        public TrailMaintenanceSurveyPage()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // BindingContext is assigned before InitializeComponent so the XAML bindings resolve
            // against this view model as soon as they are created.
            BindingContext = viewModel = new MapPageViewModel();
            InitializeComponent();
            // This has to follow InitializeComponent, because the map control is created by the
            // XAML and map is null before that.
            viewModel.Map = map.GoogleMapReference;
            viewModel.MyEvent += ViewModel_MyEvent;
            map.GoogleMapReference.PropertyChanged += Map_PropertyChanged;     
            map.GoogleMapReference.CameraIdled += GoogleMapReference_CameraIdled;
            // These calls apply the stored toggles to the map and set the button icon colours
            // before the page first appears; OnAppearing applies them again.
            SetElevationLineButton(appSettings.ShowElevationLine);
            SetKmButton(appSettings.ShowKmMarker);
            SetShowMapLegend(appSettings.ShowMapLegend);
            SetLocationSettingsWarning();
            map.ShowCenterCrossPoint = true;
            // The message carries a map type string that is handed to ChangeMapTypeAsync without
            // being checked.
            MessagingCenter.Subscribe<MapListItem, string>(this, "mapType", (sender, arg) =>
            {
                ChangeMapTypeAsync(arg);
                // The map page under this one also gets "mapType" and pops the Map types page.
            });
            // Removing the handler before adding it keeps a single subscription, because -= on a
            // handler that is not attached does nothing; OnAppearing and OnResume repeat this pair
            // for the same reason.
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;
            // The stored value is JSON written under this key; if the key is missing, a fixed
            // default rectangle is used.
            if (Application.Current.Properties.Keys.Contains("Map_LastCameraBounds"))
            {
                viewModel.CurrentBounds = JsonConvert.DeserializeObject<Bounds>(Application.Current.Properties["Map_LastCameraBounds"].ToString());
            }
            else
            {
                viewModel.CurrentBounds = new Bounds(new Position(-34.5089343231457, 172.638554982841, 0), new Position(-34.39680640348, 172.724891267717, 0));
            }
            // The camera is restored from the saved target and zoom; the saved JSON must
            // deserialize to CamPos, otherwise JsonConvert throws here and the page is not built.
            if (Application.Current.Properties.Keys.Contains("Map_LastCameraPosition"))
            {
                MapPageViewModel.CamPos resultCameraPosition = JsonConvert.DeserializeObject<MapPageViewModel.CamPos>(Application.Current.Properties["Map_LastCameraPosition"].ToString());
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(resultCameraPosition.Target, resultCameraPosition.Zoom));
            }
            else
            {
                map.GoogleMapReference.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(-34.4528703633129, 172.681723125279, 0), 12.3476686477661);
            }
            map.GoogleMapReference.PinClicked += Pin_Clicked;
        }
        /// <summary>
        /// Turns each polyline in TrackItems into a Track whose points are coloured by elevation,
        /// then builds a fixed colour scale for the elevation legend; it touches map properties, so
        /// it runs on the UI thread.
        /// </summary>
        public void dispTracks()
        {
            List<Track> fullTrailPath = new List<Track>();
            List<SKColor> elevationProfile = new List<SKColor>();
            foreach (Polyline track in viewModel.TrackItems)
            {
                // Empty polylines are skipped, so Bounds.FromPinDescriptions is never given an
                // empty point array.
                if (track.Positions.Count > 0)
                {
                    Track pTrack = new Track();
                    pTrack.NewStart = true;
                    // The .Value on the selector's result throws InvalidOperationException if the
                    // selector returns null for an elevation, so the selector must give a colour
                    // for every elevation value it is passed.
                    pTrack.Points = track.Positions.Select(x => new PinDescription() { Position = new Position(x.Latitude, x.Longitude, x.Elevation), MapPointColor = ColorBaseValueSelector(x.Elevation).Value }).ToArray();
                    pTrack.Bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPinDescriptions(pTrack.Points);
                    fullTrailPath.Add(pTrack);
                }
            }
            map.GoogleMapReference.FullTrailPath = fullTrailPath;
            map.GoogleMapReference.Tracks = viewModel.TrackItems;
            // 400 steps of 5 feed the selector the inputs 0, 5, 10, ... 1995, so the legend holds
            // 400 colours covering 0 to 1995.
            for (int x = 0; x < 400; x++)
            {
                elevationProfile.Add(ColorBaseValueSelector(x * 5).Value.ToSKColor());
            }
            map.ElevationProfile = elevationProfile;
        }
        /// <summary>
        /// Starts pin loading on the first CameraPosition change; while NeedsLoading is true, later
        /// camera changes pass through this handler without doing anything.
        /// </summary>
        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!NeedsLoading)
			{
                if (e.PropertyName == "CameraPosition")
                {

                    NeedsLoading = true;
                    // The task is not awaited, so ReloadTracks and ReloadPins below run straight
                    // away, before LoadPins has finished.
                    Task.Run(async () =>
                    {
                        await LoadPointsAsync();
                    }).ConfigureAwait(false);
                    map.GoogleMapReference.ReloadTracks();
                    map.GoogleMapReference.ReloadPins();
                }
            }
        }

        /// <summary>
        /// A get-only property initialised with GetSpeedColor; dispTracks uses it both for point
        /// colours and for the 400-step legend.
        /// </summary>
        public Func<double, Color?> ColorBaseValueSelector { get; } = GetSpeedColor;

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
        /// Called from a Task.Run in ViewModel_MyEvent, so the assignment is posted back to the
        /// main thread, where map properties must be set.
        /// </summary>
        public void LoadMapData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                map.GoogleMapReference.Tracks = viewModel.TrackItems;
            });
        }

		/// <summary>
		/// Dispatches by string; the first if is separate from the if/else chain after it, so
		/// "LoadMapData" also falls through to the final else and dispPins runs as well.
		/// </summary>
		private void ViewModel_MyEvent(string someParameter)
		{
            if (someParameter == "LoadMapData")
			{

                Task.Run(() => LoadMapData());
            }
            if (someParameter == "ShowBottomSheet")
            {
                // The bottom padding equals the sheet's half height plus 35, so map controls stay
                // above the sheet; this moves the sheet without changing currentPosition or
                // currentPositionY.
                map.GoogleMapReference.Padding = new Thickness(0, 35, 0, yHalfPosition + 35);
                bottomSheet.TranslateTo(bottomSheet.X, -yHalfPosition, 250);
            }
            else if (someParameter == "123")
            {
                // Every string other than "ShowBottomSheet" and "123" ends in the else below and
                // redraws the pins.
                Device.BeginInvokeOnMainThread(() => dispTracks());
            }
			else
			{
                Device.BeginInvokeOnMainThread(() => dispPins());
            }
		}
        private void dispPins()
		{
            // Runs on the UI thread, where ViewModel_MyEvent posts it.
            map.GoogleMapReference.PinsKM = viewModel.POIItems;
            map.ReloadPins();
        }
        /// <summary>
        /// Pin taps are handled entirely by the view model.
        /// </summary>
        private void Pin_Clicked(Object sender,PinClickedEventArgs e)
		{
            viewModel.PinClicked(sender,e);
		}
        private async Task UpdateTrackStatsAsync(CameraIdledEventArgs e)
        {
            if (e != null && e.Position != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }

        /// <summary>
        /// TotalY is negative when the finger moves up, so raising the sheet means making its
        /// TranslationY more negative; currentPositionY holds the sheet height as a positive
        /// number.
        /// </summary>
        void PanGestureRecognizer_PanUpdated(System.Object sender, Xamarin.Forms.PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case Xamarin.Forms.GestureStatus.Running:
                    // Upper bound 0 keeps the sheet from being dragged below its resting place;
                    // lower bound is -(Height - Height*0.25), so on an 800-high page the sheet can
                    // rise at most 600. The value is computed but the translations below use
                    // currentPositionY instead.
                    double target = Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(this.Height * .25 - this.Height));
                    //Set the initial y touch position(valueY) to the current e.TotalY at the begining of the torch. 
                    //Monitor the y value change and we dont need to know about the x value
                    //if the y value is moving away or towards the initial y position up or down
                    //y 5 pixles up or down will trigger the bottom tab
                    if (e.TotalY >= 5 || e.TotalY <= -5 && isTurnY == false)
                    {
                        isTurnY = true;
                    }

                    if (isTurnY == true)
                    {
                        // valueY is the TotalY saved when the last gesture completed; both flags
                        // can become true during one gesture, and then the up branch wins because
                        // it is tested first.
                        if (e.TotalY <= valueY)
                        {
                            up = true;
                        }
                        if (e.TotalY >= valueY)
                        {
                            down = true;
                        }
                    }

                    //Pan Up the BottomSheet
                    if (up == true)
                    {
                        map.Padding = new Thickness(0, 0, 0, yHalfPosition);
                        if (Device.RuntimePlatform == "Android")
                        {
                            //Here check the current Y grid position with the Y pan position and see 
                            //if that will go out of screen, if so then translate it to the final destination
                            //otherwise translate it to pan position. We use 1*(currentPositionY + -1 * e.TotalY) becuase
                            //we read it move and get this as possitive while we need the negative value.
                            if (yFullPosition < currentPositionY + -1 * e.TotalY)
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yFullPosition, 250);
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -1 * (currentPositionY + -1 * e.TotalY), 250);
                            }
                        }
                        //If the Devise is IOS
                        else
                        {
                            //Here check the current Y grid position with the Y pan position and see 
                            //if that will go out of screen, if so then translate it to the final destination
                            //otherwise translate it to pan position. We use 1*(currentPositionY + -1 * e.TotalY) becuase
                            //we read it move and get this as possitive while we need the negative value.
                            if (yFullPosition < currentPositionY + -1 * e.TotalY)
                            {
                                // On iOS the animation is 20 ms, not 250, so the sheet tracks the
                                // finger closely during the drag.
                                bottomSheet.TranslateTo(bottomSheet.X, -yFullPosition, 20);
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -1 * (currentPositionY + -1 * e.TotalY), 20);
                            }
                        }

                    }
                    //Pan Down the BottomSheet
                    else if (down == true)
                    {
                        map.Padding = new Thickness(0, 0, 0, 0);
                        if (Device.RuntimePlatform == "Android")
                        {
                            //Here check the current Y grid position with the Y pan position and see 
                            //if that will go out of screen, if so then translate it to the final destination
                            //otherwise translate it to pan position.
                            if (yZeroPosition > currentPositionY - e.TotalY)
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yZeroPosition, 250);
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -(currentPositionY - e.TotalY), 250);
                            }
                        }
                        //If the Devise is IOS
                        else
                        {
                            //Here check the current Y grid position with the Y pan position and see 
                            //if that will go out of screen, if so then translate it to the final destination
                            //otherwise translate it to pan position.
                            if (yZeroPosition > currentPositionY - e.TotalY)
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yZeroPosition, 20);
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -(currentPositionY - e.TotalY), 20);
                            }
                        }
                    }
                    break;
                case Xamarin.Forms.GestureStatus.Completed:
                    //Take the current top position of the grid Y and add it it the possition of the 
                    //pan gesture to get the current top Y grid position
                    valueY = e.TotalY;
                    // TranslationY is read while the drag animation may still be running, so y is
                    // the sheet's position at release.
                    y = bottomSheet.TranslationY;
                    //tile moving up. Decide where to place the bottom sheet
                    if (up == true)
                    {
                        if (currentPosition == 1)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, -yFullPosition, 250);
                            currentPosition = 2;
                            currentPositionY = yFullPosition;
                        }
                        else if (currentPosition == 0)
                        {
                            // Middle is the sheet height at release. Example: Middle 420 with half
                            // 340 and full 610 gives distances 80 and 190, so the sheet snaps to
                            // half.
                            double Middle = -1 * y;
                            double half = Math.Abs(Middle - yHalfPosition);
                            double full = Math.Abs(Middle - yFullPosition);

                            if (half < full)
                            {

                                bottomSheet.TranslateTo(bottomSheet.X, -yHalfPosition, 250);
                                currentPosition = 1;
                                currentPositionY = yHalfPosition;
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yFullPosition, 250);
                                currentPosition = 2;
                                currentPositionY = yFullPosition;
                            }
                        }
                    }
                    //tile moving down. Decide where to place the bottom sheet
                    else if (down == true)
                    {
                        if (currentPosition == 1)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, -yZeroPosition, 250);
                            currentPosition = 0;
                            currentPositionY = yZeroPosition;
                        }
                        else if (currentPosition == 2)
                        {
                            // Example: Middle 200 with half 340 and zero 0 gives distances 140 and
                            // 200, so the sheet snaps to half; a tie goes to closed.
                            double Middle = -1 * y;
                            double half = Math.Abs(Middle - yHalfPosition);
                            double Zero = Math.Abs(Middle - yZeroPosition);

                            if (half < Zero)
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yHalfPosition, 250);
                                currentPosition = 1;
                                currentPositionY = yHalfPosition;
                            }
                            else
                            {
                                bottomSheet.TranslateTo(bottomSheet.X, -yZeroPosition, 250);
                                currentPosition = 0;
                                currentPositionY = yZeroPosition;
                            }
                        }
                    }
                    //Reset variable
                    y = bottomSheet.TranslationY;
                    // up, down and isTurnY are cleared here, so the next gesture again takes its
                    // direction only once it has moved 5 units.
                    up = false;
                    down = false;
                    isTurnY = false;
                    break;
            }
            return;
        }

        /// <summary>
        /// Each camera-idle event starts a new thread that runs UpdateTrackStatsAsync with the
        /// event's arguments.
        /// </summary>
        private void GoogleMapReference_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            new Thread(async () => await UpdateTrackStatsAsync(e)).Start();
        }
        protected override void OnAppearing()
        {
            ((Application.Current.MainPage as MasterDetailPage).Master as MainPage).UpdateLoginStatus();
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            map.GoogleMapReference.CameraIdled += Map_CameraChangedAsync;
            map.GoogleMapReference.UiSettings.RotateGesturesEnabled = false;
            // The path colour is applied on every appearance, so a change made on the settings
            // page takes effect when the user returns.
            if (appSettings.PathColorOverride)
            {
                map.DefaultLineColor = Xamarin.Forms.Color.FromHex(appSettings.PathColorHex);
            }
            else
			{ 
                map.DefaultLineColor = null; 
            }
            var safeInsetBottom = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).VerticalThickness;
            var bottom = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Bottom;
            var top = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Top;

            // Example: with screenHeight 800, the half stop is 800 / 2 - 60 = 340 and the full
            // stop is 800 - 190 = 610; closed is 0.
            yHalfPosition = App.screenHeight / 2 - 60;
            yFullPosition = App.screenHeight - 190;

            if (Device.RuntimePlatform == "iOS")
            {
                yFullPosition = App.screenHeight - 190;
            }
            yZeroPosition = 0;
            // Position codes: 0 closed, 1 half, 2 full. currentPositionY must be kept in step with
            // currentPosition because the pan handler reads both.
            currentPosition = 1;
            currentPositionY = yHalfPosition;

            // Every appearance resets the sheet to the half position, whatever position it had
            // before.
            bottomSheet.TranslateTo(bottomSheet.X, -yHalfPosition, 250);
            map.GoogleMapReference.Padding = new Thickness(0, 35, 0, 35);
            base.OnAppearing();
            SetElevationLineButton(appSettings.ShowElevationLine);
            SetShowMapLegend(appSettings.ShowMapLegend);
            SetKmButton(appSettings.ShowKmMarker);
            // _initialized guards one-time work so that tracks are loaded, the saved tile type is
            // applied and the view model is started only on the first appearance, not every time
            // the page is shown again.
            if (_initialized == false)
            {
                _initialized = true;
                // Track loading runs on its own thread and is not awaited, so the rest of
                // OnAppearing carries on while tracks load.
                new Thread(async () => await LoadTracksAsync()).Start();
                // The tile type saved under this key is restored only on the first appearance.
                if (Application.Current.Properties.Keys.Contains("Map_LastTileCode"))
                {
                    ChangeMapTypeAsync(Application.Current.Properties["Map_LastTileCode"].ToString());
                }
                viewModel.OnAppearing();
                // The camera position is handed to the view model after viewModel.OnAppearing has
                // run.
                viewModel.CameraPosition = map.GoogleMapReference.CameraPosition;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomControlsEnabled = true;
                map.GoogleMapReference.UiSettings.ZoomGesturesEnabled = true;
                map.GoogleMapReference.UiSettings.CompassEnabled = true;
            }
            SetLocationSettingsWarning();
        }
        /// <summary>
        /// Location display is always turned off; the camera position is saved and the camera
        /// handler detached only when Exten.IsWithin returns true for the target and the two fixed
        /// corner positions.
        /// </summary>
        public async Task OnSaveSettings()
        {
            map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            map.GoogleMapReference.MyLocationEnabled = false;
            if (Exten.IsWithin(map.GoogleMapReference.CameraPosition.Target, new Position(-47.800326, 161.754462, 0), new Position(-37.7723521, 176.870689, 0)))
            {
                await viewModel.OnSaveSettings(map.GoogleMapReference.CameraPosition);
                map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
            }
        }
        /// <summary>
        /// Asks for permission only when it has not yet been granted, then refreshes the location
        /// UI; it returns true whatever the user chose.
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
        /// When permission is granted this hides the location prompt and enables the map's location
        /// layer; otherwise it shows the prompt and turns the layer off.
        /// </summary>
        public async void SetLocationSettingsWarning()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            Location result = null;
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
                    // Each catch block swallows the exception, so a failed lookup leaves result
                    // null and the next step runs.
                    result = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                }
                catch (FeatureNotEnabledException fneEx)
                {
                }
                catch (PermissionException pEx)
                {
                }
                catch (Exception ex)
                {
                }
                // When there is no cached location, a fresh fix is requested at the lowest
                // accuracy with a 1 second timeout.
                if (result == null)
                {
                    try
                    {
                        result = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.Lowest,
                            Timeout = TimeSpan.FromSeconds(1)
                        });
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                    }
                    catch (PermissionException pEx)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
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

        /// <summary>
        /// The returned task is not awaited, so the tap handler returns before the permission
        /// dialog closes.
        /// </summary>
        void OnLocationTapped(object sender, EventArgs args)
        {
            EnableLocationServicesAsync();
        }
        void OnKmTapped(object sender, EventArgs args)
        {
            // Each toggle handler inverts the map's current state and passes it to the matching
            // setter, which also saves it.
            SetKmButton(!map.ShowMapKmMarkers);
        }
        void OnElevationTapped(object sender, EventArgs args)
        {
            try
            {
                SetElevationLineButton(!map.ShowMapElevationLine);
            }
            catch(Exception ex)
			{
                throw ex;
			}
        }
        void OnShowMapLegend(object sender, EventArgs args)
        {
            SetShowMapLegend(!map.ShowMapLegend);
        }
        /// <summary>
        /// The map flag, the stored setting and the icon colour are set together, white for on and
        /// black for off, so all three stay in step.
        /// </summary>
        private void SetKmButton(bool show)
        {
            map.ShowMapKmMarkers = show;
            appSettings.ShowKmMarker = map.ShowMapKmMarkers;
            if (map.ShowMapKmMarkers)
            {
                ShowKmButtonFIS.Color = Color.White;
            }
            else
            {
                ShowKmButtonFIS.Color = Color.Black;
            }
        }
        private void SetShowMapLegend(bool show)
        {
            map.ShowMapLegend = show;
            appSettings.ShowMapLegend = map.ShowMapLegend;
            if (map.ShowMapLegend)
            {
                ShowMapLegendButtonFIS.Color = Color.White;
            }
            else
            {
                ShowMapLegendButtonFIS.Color = Color.Black;
            }
        }
        private void SetElevationLineButton(bool show)
        {
            try
            {
                // The path colour and width are read from settings again on each call, so toggling
                // the elevation line also applies any changed path settings.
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
                appSettings.ShowElevationLine = show;
                if (map.ShowMapElevationLine)
                {
                    ShowElevationButtonFIS.Color = Color.White;
                }
                else
                {
                    ShowElevationButtonFIS.Color = Color.Black;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        void OnMapTypeTapped(object sender, EventArgs args)
        {
            try
            {
                var mainPage = Application.Current.MainPage as MasterDetailPage;
                var navPage = mainPage.Detail as NavigationPage;
                // Closes the flyout menu before pushing, and logs the page change with the user id
                // before navigation starts.
                mainPage.IsPresented = false;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Page Change",
                    new Dictionary<string, string> {
                        { "Page", "MapTypePage" },
                        { "UID", appSettings.U_ID }
                          });
                // PushAsync is not awaited, so the handler returns before the navigation finishes.
                navPage.PushAsync(new MapTypePage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        void OnSettingsTapped(object sender, EventArgs args)
        {
            try
            {
                var mainPage = Application.Current.MainPage as MasterDetailPage;
                var navPage = mainPage.Detail as NavigationPage;
                mainPage.IsPresented = false;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Page Change",
                    new Dictionary<string, string> {
                        { "Page", "SettingsPage" },
                        { "UID", appSettings.U_ID }
                          });
                navPage.PushAsync(new SettingsPage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// A public method, not a page override, so it runs only when it is called from outside; it
        /// rechecks location permission and makes sure the camera handler is attached once.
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

        protected override async void OnDisappearing()
        {
            map.GoogleMapReference.UiSettings.MyLocationButtonEnabled = false;
            map.GoogleMapReference.MyLocationEnabled = false;
            // This rectangle uses its own second corner, different from the one in OnSaveSettings,
            // so the two checks can disagree for the same camera target.
            if (Exten.IsWithin(map.GoogleMapReference.CameraPosition.Target, new Position(-47.800326, 161.754462, 0), new Position(-31.371635, 175.231509, 0)))
            {
                await viewModel.OnDisappearing(map.GoogleMapReference.CameraPosition);
            }
            // The camera handler is detached after the save has been awaited, whether or not the
            // target was inside the rectangle.
            map.GoogleMapReference.CameraIdled -= Map_CameraChangedAsync;
        }
    }
}
