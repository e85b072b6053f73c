// Stand-in for Xamarin.Forms.GoogleMaps.Logics: the Web Mercator maths behind the stand-in map's
// camera. The world is 256 * 2^zoom device-independent units wide (256-unit tiles), north up.
using System;

namespace Xamarin.Forms.GoogleMaps.Logics
{
    internal static class CameraLogic
    {
        internal static MapRegion Region(CameraPosition camera, Size size)
        {
            double world = 256 * Math.Pow(2, camera.Zoom);
            double cx = X(camera.Target.Longitude, world), cy = Y(camera.Target.Latitude, world);
            double west = Longitude(cx - size.Width / 2, world), east = Longitude(cx + size.Width / 2, world);
            double north = Latitude(cy - size.Height / 2, world), south = Latitude(cy + size.Height / 2, world);
            return new MapRegion(new Position(south, west), new Position(south, east), new Position(north, west), new Position(north, east));
        }

        /// <summary>The zoom at which the whole span just fits the view.</summary>
        internal static double ZoomToFit(MapSpan span, Size size)
        {
            double width = span.LongitudeDegrees / 360;
            double height = Y(span.Center.Latitude - span.LatitudeDegrees / 2, 1) - Y(span.Center.Latitude + span.LatitudeDegrees / 2, 1);
            return Math.Min(Math.Log2(size.Width / (256 * width)), Math.Log2(size.Height / (256 * height)));
        }

        private static double X(double longitude, double world)
        {
            return (longitude + 180) / 360 * world;
        }

        private static double Y(double latitude, double world)
        {
            double sin = Math.Sin(latitude * Math.PI / 180);
            return (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * world;
        }

        private static double Longitude(double x, double world)
        {
            return x / world * 360 - 180;
        }

        private static double Latitude(double y, double world)
        {
            return Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / world))) * 180 / Math.PI;
        }
    }
}
