// Stand-in for SkiaSharp.Views.Forms: a canvas view without a native renderer. InvalidateSurface paints
// at once, on the calling thread, onto a raster surface of the view's size in pixels (1080x1920 before
// layout) and keeps the picture in LastImage for the host to show.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        private readonly object _paintLock = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKImage LastImage { get; private set; }

        public void InvalidateSurface()
        {
            lock (_paintLock)
            {
                double density;
                if (!double.TryParse(Environment.GetEnvironmentVariable("NORMETIA_DENSITY"), NumberStyles.Float, CultureInfo.InvariantCulture, out density) || density <= 0)
                    density = 2;
                var info = Width > 0 && Height > 0
                    ? new SKImageInfo((int)Math.Round(Width * density), (int)Math.Round(Height * density))
                    : new SKImageInfo(1080, 1920);
                using (var surface = SKSurface.Create(info))
                {
                    PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                    LastImage = surface.Snapshot();
                }
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }

        public static SKPoint ToSKPoint(this Point point)
        {
            return new SKPoint((float)point.X, (float)point.Y);
        }
    }
}
