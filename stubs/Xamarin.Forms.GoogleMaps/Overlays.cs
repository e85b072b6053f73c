// Stand-in for Xamarin.Forms.GoogleMaps (the project's fork): pins, lines, tile layers and the fork's
// track types. They hold what the app puts in them; Pin taps come through Map.SendPinClicked and line
// taps through Polyline.SendTap.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic
    }

    public sealed class Pin
    {
        public object Tag { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool Flat { get; set; }
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName, Color color)
        {
            BundleName = bundleName;
            Color = color;
        }

        internal string BundleName { get; }
        internal Color Color { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return new BitmapDescriptor(bundleName, Color.Default);
        }

        public static BitmapDescriptor DefaultMarker(Color color)
        {
            return new BitmapDescriptor(null, color);
        }
    }

    public sealed class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public Color StrokeColor { get; set; }
        public Color StrokeColorOriginal { get; set; }
        public float StrokeWidth { get; set; } = 1f;
        public bool IsClickable { get; set; }
        public int ZIndex { get; set; }
        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>A tap on the line: raises Clicked if the line is clickable.</summary>
        public void SendTap()
        {
            if (IsClickable)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class TileLayer
    {
        private TileLayer(Func<int, int, int, Uri> makeTileUri, Func<int, int, int, Task<byte[]>> tileImageAsync, int tileSize)
        {
            MakeTileUri = makeTileUri;
            TileImageAsync = tileImageAsync;
            TileSize = tileSize;
        }

        /// <summary>The address of tile (x, y, zoom), for a layer made by FromTileUri.</summary>
        public Func<int, int, int, Uri> MakeTileUri { get; }

        /// <summary>The image bytes of tile (x, y, zoom), for a layer made by FromAsyncImage.</summary>
        public Func<int, int, int, Task<byte[]>> TileImageAsync { get; }

        public int TileSize { get; }
        public object Tag { get; set; }

        public static TileLayer FromTileUri(Func<int, int, int, Uri> makeTileUri, int tileSize = 256)
        {
            return new TileLayer(makeTileUri, null, tileSize);
        }

        public static TileLayer FromAsyncImage(Func<int, int, int, Task<byte[]>> tileImageAsync, int tileSize = 256)
        {
            return new TileLayer(null, tileImageAsync, tileSize);
        }
    }

    public sealed class Track
    {
        public bool NewStart { get; set; }
        public PinDescription[] Points { get; set; }
        public Bounds Bounds { get; set; }
    }

    public sealed class PinDescription
    {
        public Position Position { get; set; }
        public Color MapPointColor { get; set; }
        public SKColor MapPointSKColor => new SKColor((byte)(MapPointColor.R * 255), (byte)(MapPointColor.G * 255), (byte)(MapPointColor.B * 255), (byte)(MapPointColor.A * 255));
        public string Label { get; set; }
        public double Elevation { get; set; }
        public int KM { get; set; }
    }
}
