// Stand-in for Xamarin.Forms.GoogleMaps (the project's fork): the map view. There is no native map
// behind it; it holds its state (camera, pins, lines, tile layers, the fork's track data) and raises
// the camera and pin events. The host drives it through MoveCamera/AnimateCamera/MoveToRegion and
// SendPinClicked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps.Logics;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        private const double MaxZoom = 21;
        private CameraPosition _cameraPosition = new CameraPosition(new Position(0, 0), 0);
        private bool _shown;
        private bool _showPosted;

        public Thickness Padding { get; set; }

        public event EventHandler<CameraMovingEventArgs> CameraMoving;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;
        public event EventHandler<PinClickedEventArgs> PinClicked;

        /// <summary>The camera the map opens at; read once, when the map is first shown.</summary>
        public CameraUpdate InitialCameraUpdate { get; set; }

        public CameraPosition CameraPosition
        {
            get { return _cameraPosition; }
            private set
            {
                _cameraPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The visible box, worked out from the camera and the view size; null until the map has
        /// been shown (its first camera move).
        /// </summary>
        public MapRegion Region => _shown ? CameraLogic.Region(CameraPosition, ViewSize()) : null;

        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public MapType MapType { get; set; }
        public IList<TileLayer> TileLayers { get; } = new List<TileLayer>();
        public IList<Pin> Pins { get; } = new List<Pin>();
        public IList<Polyline> Polylines { get; } = new List<Polyline>();

        public List<Polyline> Tracks { get; set; }
        public List<Track> FullTrailPath { get; set; }
        public List<PinDescription> PinsKM { get; set; }

        // The fork pushes Tracks/Pins to the native map here; the stand-in has no native map, and the
        // properties above are what the host shows.
        public void ReloadTracks()
        {
        }

        public void ReloadPins()
        {
        }

        public void ReloadTracksColor()
        {
        }

        public Task MoveCamera(CameraUpdate cameraUpdate)
        {
            Move(cameraUpdate.Camera, 1);
            return Task.CompletedTask;
        }

        public Task AnimateCamera(CameraUpdate cameraUpdate)
        {
            Move(cameraUpdate.Camera, 4);
            return Task.CompletedTask;
        }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            var zoom = Math.Min(MaxZoom, CameraLogic.ZoomToFit(mapSpan, ViewSize()));
            Move(new CameraPosition(mapSpan.Center, zoom), animate ? 4 : 1);
        }

        /// <summary>A tap on a pin: raises PinClicked and returns its arguments, whose Handled a handler may set.</summary>
        public PinClickedEventArgs SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Like the native map once it is ready: it is laid out when its page is shown, and the
            // posted call runs after the page has appeared.
            if (width > 0 && height > 0 && !_showPosted)
            {
                _showPosted = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_shown)
                        Move(InitialCameraUpdate?.Camera ?? CameraPosition, 1);
                });
            }
        }

        private void Move(CameraPosition to, int steps)
        {
            var from = CameraPosition;
            _shown = true;
            for (int i = 1; i <= steps; i++)
            {
                double f = (double)i / steps;
                CameraPosition = i == steps ? to : new CameraPosition(
                    new Position(from.Target.Latitude + (to.Target.Latitude - from.Target.Latitude) * f,
                        from.Target.Longitude + (to.Target.Longitude - from.Target.Longitude) * f),
                    from.Zoom + (to.Zoom - from.Zoom) * f);
                CameraMoving?.Invoke(this, new CameraMovingEventArgs(CameraPosition));
            }
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
        }

        // Size in device-independent units; before layout, the 1080x1920 px screen of the host.
        private Size ViewSize()
        {
            if (Width > 0 && Height > 0)
                return new Size(Width, Height);
            double density;
            if (!double.TryParse(Environment.GetEnvironmentVariable("NORMETIA_DENSITY"), NumberStyles.Float, CultureInfo.InvariantCulture, out density) || density <= 0)
                density = 2;
            return new Size(1080 / density, 1920 / density);
        }
    }

    public sealed class UiSettings
    {
        public bool RotateGesturesEnabled { get; set; }
        public bool CompassEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
    }

    public enum MapType
    {
        Street,
        Terrain,
        Satellite
    }
}
