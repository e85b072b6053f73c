/*
 * Drives a page that shows one track on a map together with an elevation chart. The page hands its
 * MapHost to OnAppearing, which stores it and calls LoadTrack. LoadTrack fetches the track's
 * sections, frames the map around them, draws one polyline per section and builds the PDF list,
 * the elevation points and the title. It then applies the map type saved under "Map_LastTileCode"
 * through AddTileLayer. Both methods work on the stored map, so OnAppearing must run before
 * either, and the single TileLayer field lets a later call remove the layer an earlier one added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenvador.NormeTia.Core.Services;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using NormeTia.Core.Skia.Presentation.Views.MapHost;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrackDetailPageViewModel : ViewModelBaseModel
    {
        private int _TrackId = 0;
        private int _prevId = 0;
        private int _nextId = 0;
        ITrailService _trailService;

        #region Property
        private string _TrackName;
        public string TrackName
        {
            get { return _TrackName; }
            set { SetProperty(ref _TrackName, value); }
        }

        private string _TrackNamePrev;
        public string TrackNamePrev
        {
            get { return _TrackNamePrev; }
            set { SetProperty(ref _TrackNamePrev, value); }
        }

        private string _TrackNameNext;
        public string TrackNameNext
        {
            get { return _TrackNameNext; }
            set { SetProperty(ref _TrackNameNext, value); }
        }

        private ViewModel _viewModel;
        public ViewModel ViewModel
        {
            get { return _viewModel; }
            set { SetProperty(ref _viewModel, value); }
        }

        private List<TrackItem> _TrackItems;
        public List<TrackItem> TrackItems
        {
            get { return _TrackItems; }
            set { SetProperty(ref _TrackItems, value); }
        }
        private ObservableCollection<PDFItem> _PDFItems;
        public ObservableCollection<PDFItem> PDFItems
        {
            get { return _PDFItems; }
            set { SetProperty(ref _PDFItems, value); }
        }
        /// <summary>
        /// One entry in the PDF list. Its command sends a "page" message naming the file with a
        /// "SubNotes." prefix; for example, FileName "Day-One.pdf" gives "SubNotes.Day-One.pdf".
        /// </summary>
        public class PDFItem
        {
            ICommand tapCommand;
            public string Name { get; set; }
            public string FileName { get; set; }

            public PDFItem()
            {
                tapCommand = new Command(OnTapped);
            }
            public ICommand TapCommand
            {
                get { return tapCommand; }
            }
            /// <summary>
            /// Acts only when the command parameter is a string; the message uses the item's own
            /// FileName, not the parameter's value.
            /// </summary>
            void OnTapped(object s)
            {
                if (s is string)
                {
                    MessagingCenter.Send(this, "page", "SubNotes." + FileName);
                }
            }
        }
        #endregion Property


        private MapHost _map;
        public SfChart chart = new SfChart();
        public string trackName = string.Empty;

        private BitmapDescriptor kmIcon = BitmapDescriptorFactory.FromBundle("km.png");
        private BitmapDescriptor km10Icon = BitmapDescriptorFactory.FromBundle("km10.png");
        private BitmapDescriptor hutIcon = BitmapDescriptorFactory.FromBundle("hut.png");
        private BitmapDescriptor campsiteIcon = BitmapDescriptorFactory.FromBundle("campsite.png");
        private BitmapDescriptor privateHotelIcon = BitmapDescriptorFactory.FromBundle("privatehotel.png");
        /// <summary>
        /// Only stores the id and resolves the trail service; nothing loads until OnAppearing
        /// supplies the map.
        /// </summary>
        public TrackDetailPageViewModel(int trackId)
        {
            PDFItems = new ObservableCollection<PDFItem>();
            _trailService = Autofac.ResolutionExtensions.Resolve<ITrailService>(Services.IoC.Container);
            this._TrackId = trackId;

        }

       

        public async Task OnAppearing(MapHost map)
        {
           
            _map = map;
            await LoadTrack(_TrackId);

        }
        /// <summary>
        /// Expects the service to return at least one section, since First, Last and the index 0
        /// reads throw on an empty list and the catch below passes the error on to the caller. Each
        /// section also needs at least one location, because its first location seeds the distance
        /// trace.
        /// </summary>
        public async Task LoadTrack(int id)
        {
            try
            {
                var Data = new List<ElevationPoint>();
                TrackItems = await _trailService.GetTrackSectionByTrackItemId(id);
                try
                {
                    // The view is framed on every position of every section at once, without
                    // animation. Any failure here is swallowed so the rest of the load still runs.
                    _map.GoogleMapReference
                    .MoveToRegion(Xamarin.Forms.GoogleMaps.MapSpan.FromPositions(
 TrackItems.SelectMany(t => t.Polyline.Positions).ToList()), false);
                }
                catch (System.Exception) { }
                // Looks up the tracks whose order numbers sit just before the first section and
                // just after the last one.
                _prevId = await AppService.Database.GetTrackIdByOrderNumber(TrackItems.First().TrackOrder - 1);
                _nextId = await AppService.Database.GetTrackIdByOrderNumber(TrackItems.Last().TrackOrder + 1);
                TrackNamePrev = "Prev Name";
                TrackNameNext = "Next Name";
                // Sums LengthKm over all sections, hazard zones included, for the title.
                decimal trackLength = 0;
                // PDF names come from the first section only, as a comma-separated list; e.g.
                // "Day-One.pdf" shows as "Day One PDF". The page loads again each time it shows.
                PDFItems.Clear();
                if (TrackItems[0].PDFItems != null)
                {
                    if (TrackItems[0].PDFItems.Contains(","))
                    {
                        foreach (var item in TrackItems[0].PDFItems.Split(',').ToList())
                        {
                            PDFItems.Add(new PDFItem
                            {
                                FileName = item,
                                Name = item.Replace('-', ' ').Replace(".pdf", "") + " PDF"
                            });
                        }
                    }
                    else
                    {
                        PDFItems.Add(new PDFItem
                        {
                            FileName = TrackItems[0].PDFItems,
                            Name = TrackItems[0].PDFItems.Replace('-', ' ').Replace(".pdf", "") + " PDF"
                        });
                    }
                }

                // Each section gets its own copy of the polyline, four times the default width,
                // drawn above other map shapes; the lines of an earlier load are removed first.
                _map.GoogleMapReference.Polylines.Clear();
                foreach (var trackSection in TrackItems)
                {
                    var polyline = new Xamarin.Forms.GoogleMaps.Polyline();
                    polyline.IsClickable = true;
                    polyline.StrokeWidth = polyline.StrokeWidth * 4;
                    polyline.StrokeColor = Color.FromHex(trackSection.Color);
                    polyline.ZIndex = 1000;

                    foreach (var position in trackSection.Polyline.Positions)
                    {
                        polyline.Positions.Add(position);
                    }
                    trackSection.Polyline.IsClickable = true;
                    _map.GoogleMapReference.Polylines.Add(polyline);


                    // Distance tracing starts at the section's first location and its FromKm, so
                    // the first point adds zero and sits exactly at FromKm. For example, FromKm 10
                    // and a second location 0.4 away by Haversine.Calculate give KM values 10 and
                    // 10.4.
                    double previousLat = trackSection.Locations.First().Lat;
                    double previousLng = trackSection.Locations.First().Lng;
                    var distFromStart = Convert.ToDouble(trackSection.FromKm);
                    trackLength = trackLength + trackSection.LengthKm;
                    // Hazard-zone sections are still drawn and counted in the length but add no
                    // points to the elevation data, so the chart can jump across them.
                    if (!trackSection.HazardZone)
                    {
                        foreach (var location in trackSection.Locations)
                        {
                            // The distance grows before the point is added, so each point carries
                            // the distance up to itself, not beyond.
                            distFromStart = distFromStart + Helpers.Haversine.Calculate(previousLat, previousLng, location.Lat, location.Lng);
                            Data.Add(new ElevationPoint() { Elevation = location.Elevation, KM = distFromStart });
                            previousLat = location.Lat;
                            previousLng = location.Lng;
                        }
                    }

                }
                // For example, WalkId 3 and sections of 12.5 and 7.25 give "3 - 19.75Km"; the
                // decimal sum keeps the digits as entered.
                TrackName = TrackItems.First().WalkId + " - " + trackLength.ToString() + "Km";
                // A new wrapper on each load replaces the whole chart source in one change
                // notification.
                ViewModel = new ViewModel(Data);
                // Falls back to the plain street map when no type was ever chosen on the map type
                // page.
                if (Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    AddTileLayer(Application.Current.Properties["Map_LastTileCode"].ToString());
                }
                else
                {
                    AddTileLayer("GoogleStreet");
                }
                // Zoom buttons and pinch zoom are both turned off, so the view stays on the
                // framing set above.
                _map.GoogleMapReference.UiSettings.ZoomControlsEnabled = false;
                _map.GoogleMapReference.UiSettings.ZoomGesturesEnabled = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty string does nothing. Otherwise all tile layers are cleared first. The three
        /// Google names switch the built-in MapType and add no layer, while every other name
        /// installs one 256-pixel tile layer kept in objTile. Names with no case of their own, such
        /// as "NZLinzTopo50", fall to the default branch and are served through GetImage.
        /// </summary>
        public void AddTileLayer(string SelectedMapType)
        {
            if (SelectedMapType != "")
            {
                _map.GoogleMapReference.TileLayers.Clear();
                if (objTile != null)
                {
                    _map.GoogleMapReference.TileLayers.Remove(objTile);
                    objTile = null;
                }
                switch (SelectedMapType)
                {
                    case "GoogleStreet":
                        _map.GoogleMapReference.MapType = MapType.Street;
                        break;
                    case "GoogleTerrain":
                        _map.GoogleMapReference.MapType = MapType.Terrain;
                        break;
                    case "GoogleSatellite":
                        _map.GoogleMapReference.MapType = MapType.Satellite;
                        break;

                    case "NZLinzTopo50OnLine":

                        _map.GoogleMapReference.TileLayers.Clear();
                        // Tile addresses are built from the x, y and zoom the map asks for,
                        // inserted in z/x/y order.
                        objTile = TileLayer.FromTileUri((x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/layer=767,style=auto/{z}/{x}/{y}.png"), 256);
                        objTile.Tag = "ORMTILE2";
                        _map.GoogleMapReference.TileLayers.Add(objTile);
                        break;
                    case "NZLinzAerial":

                        if (objTile != null)
                        {
                            _map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }
                        _map.GoogleMapReference.TileLayers.Clear();
                        objTile = TileLayer.FromTileUri((x, y, z) => new Uri($"https://tiles-a.data-cdn.linz.govt.nz/services;key=YOUR_LINZ_API_KEY/tiles/v4/set=2/EPSG:3857/{z}/{x}/{y}.png"), 256);
                        objTile.Tag = "ORMTILE3";
                        _map.GoogleMapReference.TileLayers.Add(objTile);
                        break;
                    default:

                        _map.GoogleMapReference.TileLayers.Clear();

                        if (objTile != null)
                        {
                            _map.GoogleMapReference.TileLayers.Remove(objTile);
                            objTile = null;
                        }

                        // Each tile is fetched on demand through GetImage with the chosen type
                        // name and the tile's coordinates, so the platform service decides where
                        // the image comes from.
                        objTile = TileLayer.FromAsyncImage(async (x, y, zoom) =>
                        {
                            return await GetImage(SelectedMapType, x, y, zoom);
                        }, 256);

                        objTile.Tag = "ORMTILE2";

                        _map.GoogleMapReference.TileLayers.Add(objTile);

                        break;
                }
            }



        }
        /// <summary>
        /// Resolves the platform's IImageResizer on every call and returns whatever bytes its
        /// GetMapTile yields for the type and tile.
        /// </summary>
        static async Task<byte[]> GetImage(string tileType, int x, int y, int z)
        {
            return await DependencyService.Get<Interfaces.IImageResizer>()
                .GetMapTile(tileType, x, y, z);
        }
        #region Data for the Range Area.

        public MapSpan VisibleRegion
        {
            get { return _visibleRegion; }
            set
            {
                SetProperty(ref _visibleRegion, value);
            }
        }

        private MapSpan _visibleRegion;
        #endregion

        #region Map
        private TileLayer objTile = null;
        #endregion
    }

    /// <summary>
    /// One chart sample: KM is the traced distance along the trail, and Elevation is copied from
    /// the location.
    /// </summary>
    public class ElevationPoint
    {
        public double KM { get; set; }
        public double Elevation { get; set; }

        public ElevationPoint()
        {
        }
    }

    /// <summary>
    /// Holds the point list it is given as is, without copying it.
    /// </summary>
    public class ViewModel
    {
        public List<ElevationPoint> Data { get; set; }

        public ViewModel(List<ElevationPoint> points)
        {
            Data = points;
        }
    }
}
