using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zenvador.NormeTia.Core.Helpers
{
    /// <summary>
    /// Track paths arrive in Google's encoded polyline format extended to three values per point:
    /// latitude, longitude and elevation, in that order. Each value is stored as the difference from
    /// the previous point's value, scaled and rounded to an integer (latitude and longitude times
    /// 1e5, elevation in metres times 100), zigzag-signed and written as 5-bit chunks plus 63 with
    /// 0x20 marking that more chunks follow. The backend stand-in's seed encoder uses the same form.
    /// </summary>
    public class GoogleMapsPolylineConverter
    {
        private const double LatLngFactor = 1e5;
        private const double ElevationFactor = 100;

        public class Location
        {
            public double Lat { get; set; }
            public double Lng { get; set; }
            public double Elevation { get; set; }
        }

        public static List<Location> Decode(string encodedPath)
        {
            var locations = new List<Location>();
            int index = 0;
            long lat = 0, lng = 0, elevation = 0;
            while (index < encodedPath.Length)
            {
                lat += ReadValue(encodedPath, ref index);
                lng += ReadValue(encodedPath, ref index);
                elevation += ReadValue(encodedPath, ref index);
                locations.Add(new Location
                {
                    Lat = lat / LatLngFactor,
                    Lng = lng / LatLngFactor,
                    Elevation = elevation / ElevationFactor
                });
            }
            return locations;
        }

        public static Polyline ConvertLocationsToPolyline(List<Location> locations)
        {
            var polyline = new Polyline();
            foreach (var location in locations)
            {
                polyline.Positions.Add(new Position(location.Lat, location.Lng, location.Elevation));
            }
            return polyline;
        }

        /// <summary>
        /// A clickable track line whose Tag is the section's PkId. hazardZone does not change the
        /// line; the caller has already picked its colour.
        /// </summary>
        public static Polyline DecodePolyline(string encodedPath, EventHandler clicked, int pkId, Color strokeColor, int strokeWidth, bool hazardZone, Color originalColor)
        {
            var polyline = ConvertLocationsToPolyline(Decode(encodedPath));
            polyline.Tag = pkId;
            polyline.IsClickable = true;
            polyline.Clicked += clicked;
            polyline.StrokeColor = strokeColor;
            polyline.StrokeWidth = strokeWidth;
            polyline.StrokeColorOriginal = originalColor;
            return polyline;
        }

        private static long ReadValue(string encodedPath, ref int index)
        {
            long result = 0;
            int shift = 0;
            int chunk;
            do
            {
                chunk = encodedPath[index++] - 63;
                result |= (long)(chunk & 0x1f) << shift;
                shift += 5;
            } while (chunk >= 0x20);
            return (result & 1) != 0 ? ~(result >> 1) : (result >> 1);
        }
    }
}
