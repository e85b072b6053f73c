/*
 * Backs the trail map page with three jobs: loading track polylines and POIs from the trail
 * service, building the map's pins, and sending taps on pins, tracks and menu entries to detail
 * pages. ShowPinsByViewAsync adds pins to Map.Pins and records each POI in PinsAdded, so later
 * calls add only POIs not yet on the map. ShowPinsZoomAsync and ShowPin then decide visibility
 * from the camera zoom, the user's marker settings and whether each POI type is active. Map must
 * be assigned before either pin method runs. The camera position is held by the trail service, and
 * OnDisappearing and OnSaveSettings save it to application properties as JSON.
 */
using Autofac;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Command = Xamarin.Forms.Command;
using Map = Xamarin.Forms.GoogleMaps.Map;


namespace Zenvador.NormeTia.Core.ViewModels
{
    internal class MapPageViewModel : ViewModelBaseModel
    {
        #region Events

        /// <summary>
        /// Raised with a fixed string once a load completes: "321" after LoadPins, "123" after
        /// LoadTracks and "LoadMapData" after LoadMapData, so a subscriber can tell which load
        /// finished.
        /// </summary>
        public delegate void MyEventAction(string someParameter);

        public event MyEventAction MyEvent;

        #endregion

        #region Fields

        private MapSpan _visibleRegion;
        
        /// <summary>
        /// Keys are the PkIds of POIs already placed in Map.Pins; key and value are the same
        /// number. Nothing in this class removes entries, so a POI is added to the map at most once
        /// per view model instance.
        /// </summary>
        Dictionary<int, int> PinsAdded;


        /// <summary>
        /// Used by the load methods, navigation analytics and the tap handlers; the pin methods
        /// read a fresh AppSettingsStore on each call instead.
        /// </summary>
        AppSettingsStore appSettings = new AppSettingsStore();

        bool _toggleTemp = false;
        ITrailService _TrailService;

        /// <summary>
        /// Each icon is created once per view model and shared by every pin of its kind that
        /// ShowPinsByViewAsync builds.
        /// </summary>
        BitmapDescriptor kmIcon = BitmapDescriptorFactory.FromBundle("km");
        BitmapDescriptor km10Icon = BitmapDescriptorFactory.FromBundle("km10");
        BitmapDescriptor hutIcon = BitmapDescriptorFactory.FromBundle("ic_hut");
        BitmapDescriptor campsiteIcon = BitmapDescriptorFactory.FromBundle("campsite");
        BitmapDescriptor privateHotelIcon = BitmapDescriptorFactory.FromBundle("privatehotel");
        BitmapDescriptor waterIcon = BitmapDescriptorFactory.FromBundle("water");

        #endregion 

        #region constructor

        /// <summary>
        /// The collections are created before the message subscription so that a "show" message
        /// arriving at once finds them in place.
        /// </summary>
        public MapPageViewModel()
        {
            
            TrackItems = new List<Polyline>();
            POIItems = new List<PinDescription>();
            PinsAdded = new Dictionary<int, int>();
            Polylines = new ObservableCollection<Polyline>();
            // The trail service also holds CameraPosition, so the camera state lives in whatever
            // instance the container hands out.
            _TrailService = IoC.Container.Resolve<ITrailService>();

            // When the settings page sends "show", pin visibility is recomputed against the new
            // marker settings; the returned task is not awaited, so the callback returns before
            // the pins update.
            MessagingCenter.Subscribe<SettingsPage, string>(this, "show", (sender, arg) =>
            {
                ShowPinsZoomAsync();
            });
        }

        #endregion

        #region Properties 

        /// <summary>
        /// Filled lazily by ShowPinsZoomAsync on its first run and reused afterwards to tell
        /// whether a POI type is active.
        /// </summary>
        public List<LocalPOITypeEntity> _poiTypes;
        public List<LocalPOITypeEntity> PODTypes { get; set; }

        public bool ToggleTemp
        {
            get { return _toggleTemp; }
            set
            {
                SetProperty(ref _toggleTemp, value);
            }
        }

        public List<Polyline> TrackItems { get; set; }

        public List<PinDescription> POIItems { get; set; }

        public MapSpan VisibleRegion
        {
            get { return _visibleRegion; }
            set
            {
                SetProperty(ref _visibleRegion, value);
            }
        }

        public Command LoadItemsCommand { get; set; }

        public ObservableCollection<Polyline> Polylines { get; set; }

        public ObservableCollection<TileLayer> TileLayers { get; set; }

        /// <summary>
        /// Reads and writes go straight to the trail service. Assigning a camera position starts
        /// ShowTracksAsync without awaiting it, but only while Polylines is null or empty, so
        /// tracks load on the first assignment and later camera moves do not reload them.
        /// </summary>
        public CameraPosition CameraPosition
        {
            get
            {
                return _TrailService.CameraPosition;
            }

            set
            {
                _TrailService.CameraPosition = value;

                if (Polylines == null || Polylines.Count == 0)
                {
                    ShowTracksAsync().ConfigureAwait(false);
                }
            }
        }
        bool isBusyLoading = false;
        /// <summary>
        /// The getter is true while either the track load or the pin load has its flag set. An
        /// assignment goes through SetProperty to raise a change notification, but the value read
        /// back always comes from the two flags.
        /// </summary>
        public bool IsBusyLoading
        {
            get { return isShowPinsByViewAsyncBusy || isShowTracksAsyncBusy; }
            set
            {
                SetProperty(ref isBusyLoading, value);
            }
        }


        /// <summary>
        /// Serialized to application properties by OnDisappearing and OnSaveSettings.
        /// </summary>
        public Bounds CurrentBounds { get; internal set; }

        /// <summary>
        /// ShowPinsByViewAsync adds to this map's Pins and ShowPinsZoomAsync walks them, so it must
        /// be set before either runs.
        /// </summary>
        public Map Map { get; internal set; }

        /// <summary>
        /// Re-entry guards for ShowTracksAsync and ShowPinsByViewAsync; each is cleared when its
        /// method ends, whether it finishes or throws.
        /// </summary>
        bool isShowTracksAsyncBusy = false;
        bool isShowPinsByViewAsyncBusy = false;
        /// <summary>
        /// Stays false until the first ShowPinsByViewAsync pass completes. During that pass huts,
        /// campsites and holiday parks are added regardless of the viewport.
        /// </summary>
        bool isNonKmPinsLoaded = false;
        #endregion

        #region Methods

        

        /// <summary>
        /// Rebuilds POIItems from POIs of type 1 only, with the kilometre marker converted to an
        /// int. If the fetch or a conversion throws, the catch ends the method without raising
        /// MyEvent and POIItems keeps the pins added so far. A null KmMarker is one such case,
        /// because .Value throws. IsBusy is reset either way.
        /// </summary>
        public async Task LoadPins()
        {
            try
            {               

                POIItems.Clear();

                Console.WriteLine("SlowMethod Start");

                var items = await _TrailService.GetPOIEntityItemsAsync();
                Console.WriteLine("SlowMethod GetPeopleAsync");
                foreach (var x in items.Where(x => x.POITypeID == 1))
                {
                    POIItems.Add(new PinDescription

                    {
                        Position = new Position(x.Latitude, x.Longitude, 0),
                        Label = x.Name,
                        Elevation = 0,
                        KM = System.Convert.ToInt32(x.KmMarker.Value)

                    });
                }

                Console.WriteLine("SlowMethod Done");

                MyEvent?.Invoke("321");
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }


        public async Task LoadTracks()
        {
            try
            {
                TrackItems.Clear();

                Console.WriteLine("SlowMethod Start");

                var items = await _TrailService.GetTrackPolylinesAsync();
                // Keeps non-hazard segments plus hazard segments whose FromKm equals ToKm, drops
                // PkId 2427, and orders by FromKm. A hazard segment with FromKm 12 and ToKm 15 is
                // removed; one with 12 and 12 is kept.
                items = items.Where(x => !x.HazardZone || (x.FromKm == x.ToKm)).Where(x => x.PkId != 2427).OrderBy(x => x.FromKm).ToList();
                Console.WriteLine("SlowMethod GetPeopleAsync");

                var lineWidth = appSettings.PathSize;


                foreach (var x in items)
                {
                    // For these three PkIds an empty Polyline is inserted into TrackItems just
                    // before the decoded one.
                    if (x.PkId == 2519 || x.PkId == 2522 || x.PkId == 2563) 
                    {
                        TrackItems.Add(new Polyline());
                    }

                    // Colour precedence for ordinary segments: with ShowElevationLine on, the line
                    // is transparent; otherwise the PathColorHex setting is used when
                    // PathColorOverride is on, and the segment's own colour when it is off.
                    var trackColor = (appSettings.ShowElevationLine) ? Xamarin.Forms.Color.Transparent : (appSettings.PathColorOverride) ? Xamarin.Forms.Color.FromHex(appSettings.PathColorHex) : Xamarin.Forms.Color.FromHex(x.Color);

                    // Hazard segments ignore the colour override: they are transparent under
                    // ShowElevationLine and keep their own colour otherwise.
                    var hazardColor = (appSettings.ShowElevationLine) ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.FromHex(x.Color);

                    // The segment's own colour is always passed as the last argument, even when
                    // the drawn colour is transparent or overridden. Polyline_Clicked is attached
                    // so that a tap opens the track's detail page.
                    TrackItems.Add(GoogleMapsPolylineConverter.DecodePolyline(x.EncodedPath, Polyline_Clicked, x.PkId, ((x.HazardZone) ? hazardColor : trackColor), lineWidth, x.HazardZone, Xamarin.Forms.Color.FromHex(x.Color)));
                }





                Console.WriteLine("SlowMethod Done");

                MyEvent?.Invoke("123");
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does the work of LoadTracks and LoadPins in one call, with two differences on the track
        /// side: PkId 2426 is also excluded and segments are ordered by Sequence instead of FromKm.
        /// No empty placeholder polylines are inserted.
        /// </summary>
        public async Task LoadMapData()
        {
            try
            {

                var lineWidth = appSettings.PathSize;

                TrackItems.Clear();


                var items = await _TrailService.GetTrackPolylinesAsync();
                items = items.Where(x => (!x.HazardZone || (x.FromKm == x.ToKm)) 
                                                && x.PkId != 2427
                                                && x.PkId != 2426
                        ).OrderBy(x => x.Sequence).ToList();
                Console.WriteLine("SlowMethod GetPeopleAsync");
                foreach (var x in items)
                {
                    var trackColor = (appSettings.ShowElevationLine) ? Xamarin.Forms.Color.Transparent : (appSettings.PathColorOverride) ? Xamarin.Forms.Color.FromHex(appSettings.PathColorHex) : Xamarin.Forms.Color.FromHex(x.Color);

                    var hazardColor = (appSettings.ShowElevationLine) ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.FromHex(x.Color);

                    TrackItems.Add(GoogleMapsPolylineConverter.DecodePolyline(x.EncodedPath, Polyline_Clicked, x.PkId, ((x.HazardZone) ? hazardColor : trackColor), lineWidth, x.HazardZone, Xamarin.Forms.Color.FromHex(x.Color)));

                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }

            // The POI load runs in its own try block, so a failure while loading tracks still lets
            // the pins load.
            try
            {
                POIItems.Clear();

                var items = await _TrailService.GetPOIEntityItemsAsync();

                foreach (var x in items.Where(x => x.POITypeID == 1))
                {
                    POIItems.Add(new PinDescription

                    {
                        Position = new Position(x.Latitude, x.Longitude, 0),
                        Label = x.Name,
                        Elevation = 0,
                        KM = System.Convert.ToInt32(x.KmMarker.Value)
                    });
                }


            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
            }

            // Raised after both blocks even when either or both of them failed, unlike LoadPins
            // and LoadTracks, which raise their event only on success.
            MyEvent?.Invoke("LoadMapData");
        }


       




        #region Navigation

        /// <summary>
        /// Routes the user from MainPage/MasterDetailPage to other pages
        /// </summary>
        /// <value>The navigation command.</value>
        public ICommand NavigationCommand
        {
            get
            {
                // A new Command is built on every read of the property. The parameter must be
                // non-null because ToString is called on it for analytics before the switch.
                return new Command((value) =>
                {

                    // Expects the main page to be a MasterDetailPage whose Detail is a
                    // NavigationPage; closing the flyout first makes the pushed page visible.
                    MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage currentNavPage = masterDetailPage.Detail as NavigationPage;
                    masterDetailPage.IsPresented = false;

                    Analytics.TrackEvent("Page Change", new Dictionary<string, string>{
                        {"Page", value.ToString() },
                        {"UID", appSettings.U_ID }
                    });


                    // A value other than these two strings still closes the flyout and logs the
                    // analytics event, but pushes no page.
                    switch (value as string)
                    {
                        case "Map_Markers":
                            currentNavPage.PushAsync(new SettingsPage());
                            break;
                        case "Map_Types":
                            currentNavPage.PushAsync(new MapTypePage());
                            break;
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Tap handler for map pins. Every pin's Tag must be a PinTag, because the cast is
        /// unconditional. The POI is found again by PkId in the full POI list from the trail
        /// service.
        /// </summary>
        internal async void PinClicked(object sender, PinClickedEventArgs e)
        {
            var pinTag = (PinTag)e.Pin.Tag;
            var poiEntities = await _TrailService.GetPOIEntityItemsAsync();
            var poi = poiEntities.Where(p => p.PkId == pinTag.PkId).FirstOrDefault();

            if (poi != null)
            {
                // Only hut (type 2) and campsite (type 3) POIs with a non-zero AssetId open a
                // detail page. Other pins leave Handled unset and keep the map's default tap
                // behaviour.
                if (poi.POITypeID == 2 || poi.POITypeID == 3)
                {
                    if (poi.AssetId != 0)
                    {
                        e.Handled = true; // Pins Click actions suppressed
                        MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                        NavigationPage currentNavPage = masterDetailPage.Detail as NavigationPage;
                        masterDetailPage.IsPresented = false;

                        if (poi.POITypeID == 2)
                        {
                            Analytics.TrackEvent("Page Change", new Dictionary<string, string>{
                            {"Page", "HutDetailPage" },
                            {"UID", appSettings.U_ID },
                            {"AssestId", poi.AssetId.ToString() }
                        });
                            await currentNavPage.PushAsync(new HutDetailPage(poi.AssetId));
                        }
                        else
                        {
                            Analytics.TrackEvent("Page Change", new Dictionary<string, string>{
                            {"Page", "CampsiteDetailPage" },
                            {"UID", appSettings.U_ID },
                            {"AssestId", poi.AssetId.ToString() }
                        });

                            await currentNavPage.PushAsync(new CampsiteDetailPage(poi.AssetId));
                        }

                    }
                }
            }
        }



        /// <summary>
        /// Attached as the Tag of every pin that ShowPinsByViewAsync creates. PinType holds one of
        /// "KM10", "KM", "Hut", "Campsite", "Hotel", "Water" or "POI", and ShowPin compares against
        /// those strings.
        /// </summary>
        public class PinTag
        {
            public int POITypeID { get; set; }
            public int PkId { get; set; }
            public string PinType { get; set; }

            public override string ToString()
            {
                return POITypeID.ToString();
            }
        }

        /// <summary>
        /// Holds only bearing, target, tilt and zoom, so the JSON saved for the camera carries just
        /// those four values.
        /// </summary>
        public class CamPos 
        {
            public double Bearing { get; set; }

            public Position Target { get; set; }

            public double Tilt { get; set; }

            public double Zoom { get; set; }
        }

        /// <summary>
        /// Stores the current bounds and the camera position as JSON under two property keys, then
        /// persists the properties with SavePropertiesAsync. Anything that restores the camera has
        /// to read these same key names.
        /// </summary>
        internal async Task OnDisappearing(CameraPosition cameraPosition)
        {
            Application.Current.Properties["Map_LastCameraBounds"] = JsonConvert.SerializeObject(CurrentBounds);
            
            Application.Current.Properties["Map_LastCameraPosition"] = JsonConvert.SerializeObject(new CamPos { Bearing = cameraPosition.Bearing, Zoom = cameraPosition.Zoom, Tilt = cameraPosition.Tilt, Target = cameraPosition.Target });
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Writes the same two keys in the same way as OnDisappearing.
        /// </summary>
        internal async Task OnSaveSettings(CameraPosition cameraPosition)
        {
            Application.Current.Properties["Map_LastCameraBounds"] = JsonConvert.SerializeObject(CurrentBounds);
            Application.Current.Properties["Map_LastCameraPosition"] = JsonConvert.SerializeObject(new CamPos { Bearing = cameraPosition.Bearing, Zoom = cameraPosition.Zoom, Tilt = cameraPosition.Tilt, Target = cameraPosition.Target });
            await Application.Current.SavePropertiesAsync();
        }


        /// <summary>
        /// Sets ToggleTemp to true and logs an "OnResume" usage entry through the trail service.
        /// </summary>
        public void OnAppearing()
        {
            ToggleTemp = true;
            _TrailService.LogUsage("OnResume");
        }

        public async Task ShowTracksAsync()
        {
            // A call made while a load runs leaves the busy flag to the load that set it.
            if (isShowTracksAsyncBusy) return;
            try
            {
                
                // Always true at this point, given the early return above; the flag is set before
                // the await so that calls arriving during the load return immediately.
                if (!isShowTracksAsyncBusy)
                {
                    isShowTracksAsyncBusy = true;

                    await AddTrackPolylinesAsync();
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // The reset in finally runs on success and on a swallowed exception alike.
                // Assigning IsBusyLoading raises the change notification, and clearing the flag
                // lets a later call load again.
                isBusyLoading = IsBusyLoading;
                IsBusyLoading = isShowTracksAsyncBusy = false;
            }
        }

        private async Task AddTrackPolylinesAsync()
        {
            // The result of this call is discarded; the polylines that get added come from the
            // iOS-specific call that follows.
            await _TrailService.GetTrackPolylinesAsync();

            var items = await _TrailService.GetTrackPolylines_iOS_Async();

            foreach (var item in items)
            {
                // The tap handler is attached before the polyline reaches the collection.
                item.Polyline.Clicked += Polyline_Clicked;
                // Polylines is an ObservableCollection that the map view observes, so additions
                // are queued to the main thread. They may land after this method has returned.
                // Each queued lambda captures its own item, because a foreach variable is scoped
                // per iteration.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Polylines.Add(item.Polyline);
                });
            }
        }

        /// <summary>
        /// The polyline's Tag must hold a value that int.Parse accepts; LoadTracks and LoadMapData
        /// pass the segment's PkId when decoding. The parsed number selects the track on
        /// TrackDetailPage.
        /// </summary>
        void Polyline_Clicked(object sender, EventArgs e)
        {
            Polyline poly = (Polyline)sender;

            MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
            NavigationPage currentNavPage = masterDetailPage.Detail as NavigationPage;
            masterDetailPage.IsPresented = false;

            Analytics.TrackEvent("Page Change", new Dictionary<string, string>{
                    {"Page", "TrackDetailPage" },
                    {"UID", appSettings.U_ID },
                    {"Id", poly.Tag.ToString() }
                });

            // PushAsync is not awaited, so IsClickable is set while the navigation may still be
            // running.
            currentNavPage.PushAsync(new TrackDetailPage(int.Parse(poly.Tag.ToString())));
            poly.IsClickable = true;
        }
        /// <summary>
        /// Adds pins for POIs not yet on the map and returns at once if a previous call is still
        /// running. Only the first pass sets IsBusyLoading, which raises the loading notification;
        /// later viewport updates add pins without signalling. zoomLevel is used only for the
        /// kilometre filter below, while visibility uses the camera's current zoom.
        /// </summary>
        public async Task ShowPinsByViewAsync(Bounds bounds, double zoomLevel)
        {
            try
            {
                {
                    if (!isShowPinsByViewAsyncBusy)
                    {
                        if (isNonKmPinsLoaded)
                        {
                            isShowPinsByViewAsyncBusy = true;
                        }
                        else
                        {
                            IsBusyLoading = isShowPinsByViewAsyncBusy = true;
                        }

                        // Marker settings are read again on every call, so changes made on the
                        // settings page apply to the pins added from then on.
                        AppSettingsStore appSettingsLocal = new AppSettingsStore();

                        var showkm = appSettingsLocal.ShowKmMarker;
                        var show10km = appSettingsLocal.Show10KmMarker; 
                        var showcamp = appSettingsLocal.ShowCampsiteMarker;
                        var showHuts = appSettingsLocal.ShowHutMarker;
                        var showWater = appSettingsLocal.ShowWaterMarker;
                        var showHolidayParks = appSettingsLocal.ShowHolidayParkMarker;

                        bool doNotShow = false;
                        bool inBounds = false;


                        // POIs of type 1 are filtered out here, so this method builds pins only
                        // for huts, campsites, holiday parks, water and other types.
                        var pois = (await _TrailService.GetPOIEntityItemsAsync()).Where(x => x.POITypeID != 1).ToList();

                        Pin pin;
                        Position pos = new Position();


                        foreach (var item in pois)
                        {
                            if (!PinsAdded.ContainsKey(item.PkId))
                            {
                                // Reset for each POI, so a type with no setting of its own (the
                                // default case) is never suppressed by the user's settings.
                                doNotShow = false;

                                //Reduce amount of Pins that need rendering when Zoom is wide - show just KM10 Pins
                                if (zoomLevel <= 10 && item.POITypeID == 1 && item.KmMarker % 10 != 0)
                                {
                                    continue;
                                }

                                // On the first pass, huts, campsites and holiday parks are added
                                // anywhere on the trail; water points are always limited to the
                                // current bounds. Example: the first call over one valley adds
                                // every hut on the trail but only the water points inside that
                                // valley.
                                if (isNonKmPinsLoaded == false && item.POITypeID != 1 && item.POITypeID != 6) //For First Load - Include all Huts, Campsites, Holiday Parks (Not Water)
                                {
                                    pos = new Position(item.Latitude, item.Longitude, 0);
                                    inBounds = true;
                                }
                                else
                                {
                                    pos = new Position(item.Latitude, item.Longitude, 0);
                                    inBounds = bounds.Contains(pos);
                                }

                                // POIs outside the bounds are not recorded in PinsAdded, so a
                                // later call can add them once they come into view.
                                if (inBounds)
                                {
                                    switch (item.POITypeID)
                                    {
                                        case 1:
                                            if (item.KmMarker % 10 == 0 && item.KmMarker != 0)
                                            {
                                                doNotShow = (!show10km);

                                                pin = new Pin
                                                {
                                                    Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "KM10" },
                                                    Position = pos,
                                                    Label = item.Name,
                                                    Type = PinType.Generic,

                                                    Icon = km10Icon,
                                                    IsVisible = false,
                                                    Address = item.Description
                                                };
                                            }
                                            else
                                            {
                                                doNotShow = (!showkm);
                                                pin = new Pin
                                                {
                                                    Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "KM" },
                                                    Position = pos,
                                                    Label = item.Name,
                                                    Type = PinType.Generic,

                                                    Icon = kmIcon,
                                                    IsVisible = false,
                                                    Address = item.Description
                                                };
                                            }
                                            break;
                                        case 2:
                                            doNotShow = (!showHuts);
                                            pin = new Pin
                                            {
                                                Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "Hut" },
                                                Position = pos,
                                                Label = item.Name,
                                                Type = PinType.Generic,
                                                Icon = hutIcon,
                                                IsVisible = false,
                                                Address = item.Description
                                            };
                                            break;
                                        case 3:
                                            doNotShow = (!showcamp);
                                            pin = new Pin
                                            {
                                                Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "Campsite" },
                                                Position = pos,
                                                Label = item.Name,
                                                Type = PinType.Generic,
                                                Icon = campsiteIcon,
                                                IsVisible = false,
                                                Address = item.Description
                                            };
                                            break;
                                        case 4:
                                        case 5:
                                            doNotShow = (!showHolidayParks);
                                            pin = new Pin
                                            {
                                                Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "Hotel" },
                                                Position = pos,
                                                Label = item.Name,
                                                Type = PinType.Generic,
                                                Icon = privateHotelIcon,
                                                IsVisible = false,
                                                Address = item.Description
                                            };
                                            break;
                                        case 6:
                                            doNotShow = (!showWater);
                                            pin = new Pin
                                            {
                                                Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "Water" },
                                                Position = pos,
                                                Label = item.Name,
                                                Type = PinType.Generic,
                                                Icon = waterIcon,
                                                IsVisible = false,
                                                Address = item.Description
                                            };
                                            break;
                                        default:
                                            pin = new Pin
                                            {
                                                Tag = new PinTag { PkId = item.PkId, POITypeID = item.POITypeID, PinType = "POI" },
                                                Position = pos,
                                                Label = item.Name,
                                                Type = PinType.Generic,
                                                Icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.DefaultMarker(Color.Blue),
                                                IsVisible = false,
                                                Address = item.Description
                                            };
                                            break;
                                    }

                                    // Each pin is built hidden, and ShowPin then sets its real
                                    // visibility from the camera's current zoom and the user's
                                    // setting for that pin type.
                                    pin.Flat = true;
                                    pin.IsVisible = ShowPin(CameraPosition.Zoom, ((PinTag)pin.Tag).PinType, doNotShow);

                                    Map.Pins.Add(pin);
                                    // Recording the PkId is what stops the same POI being added
                                    // again on the next pan or zoom.
                                    PinsAdded.Add(item.PkId, item.PkId);
                                }
                                inBounds = false;
                            }
                        }

                        // Marks the first pass as done, so from now on every POI, huts included,
                        // needs to be inside the bounds to be added.
                        isNonKmPinsLoaded = true;
                        isBusyLoading = IsBusyLoading;
                        IsBusyLoading = isShowPinsByViewAsyncBusy = false;

                    }
                }
            }
            catch (Exception)
            {
                // Clears the flags before rethrowing so the caller sees the error while later
                // calls are not locked out.
                isBusyLoading = IsBusyLoading;
                IsBusyLoading = isShowPinsByViewAsyncBusy = false;
                throw;
            }

        }
        /// <summary>
        /// Checks run in order: a type switched off in settings hides the pin at any zoom; zoom 12
        /// or more shows it; zoom 8 or less hides it. Between those, KM and Water pins are hidden
        /// up to zoom 11 and other types are shown. Examples: zoom 10 Hut gives true, zoom 10 Water
        /// gives false, and zoom 11.5 Water gives true, since it passes none of the three zoom
        /// tests.
        /// </summary>
        private bool ShowPin(double zoomLevel, string pinTypeString, bool doNotShow)
        {
            if (doNotShow) return false;

            if (zoomLevel >= 12 ) return true; //Showing on all Pins

            if (zoomLevel <= 8) return false; //Pins already been filtered - no hiding required

            

            if (zoomLevel <= 11 )
            {
                if (pinTypeString == "KM" || pinTypeString == "Water") return false;
            }



            return true;
        }

        /// <summary>
        /// Recomputes visibility for every pin already on the map, without adding or removing any.
        /// It returns at once while no camera position is set.
        /// </summary>
        public async Task ShowPinsZoomAsync()
        {
            if (CameraPosition == null) return;

            int currentTag = -1;

            if (_poiTypes == null)
            {
                // The POI types are loaded from the database once and cached in _poiTypes; later
                // calls reuse the cached list.
                _poiTypes = await AppService.Database.GetAllPOITypeEntityAsync();
            }

            bool isActive = false;


            AppSettingsStore appSettingsLocal = new AppSettingsStore();

            var showkm = appSettingsLocal.ShowKmMarker;
            var show10km = appSettingsLocal.Show10KmMarker;
            var showcamp = appSettingsLocal.ShowCampsiteMarker;
            var showHuts = appSettingsLocal.ShowHutMarker;
            var showWater = appSettingsLocal.ShowWaterMarker;
            var showHolidayParks = appSettingsLocal.ShowHolidayParkMarker;

            bool doNotShow = false;

            // Pins are walked grouped by POI type, so the active-type lookup below runs once per
            // group instead of once per pin.
            foreach (var pin in Map.Pins.OrderBy(p => ((PinTag)p.Tag).POITypeID))
            {
                if (currentTag != ((PinTag)pin.Tag).POITypeID)
                {
                    currentTag = ((PinTag)pin.Tag).POITypeID;
                    // A type counts as active only if a POI type with that PkId exists and has
                    // Active set; otherwise all its pins are hidden whatever the marker settings
                    // say.
                    isActive = _poiTypes.Where(p => p.PkId == currentTag && p.Active == true).Count() > 0;
                }

                switch (((PinTag)pin.Tag).POITypeID)
                {
                    case 1: //KM
                        if (((PinTag)pin.Tag).PinType == "KM10")
                        {
                            doNotShow =  (!show10km);
                        }
                        else
                        {
                            doNotShow = (!showkm);
                        }
                        break;                    
                    case 2: //Hut
                        doNotShow = (!showHuts);
                        break;
                    case 3: //Campsite
                        doNotShow = (!showcamp);
                        break;
                    case 4                           ://Private Accommodation
                    case 5:
                        doNotShow = (!showHolidayParks);
                        break;
                    case 6: //Water
                        doNotShow = (!showWater);
                        break;
                }

                // An inactive type overrides both the user's settings and the zoom rules in
                // ShowPin.
                if (!isActive)
                {
                    pin.IsVisible = false;
                }
                else
                {
                    pin.IsVisible = ShowPin(CameraPosition.Zoom, ((PinTag)pin.Tag).PinType, doNotShow);
                }
            }
        }
        #endregion
    }
}
