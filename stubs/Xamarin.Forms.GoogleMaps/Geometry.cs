// Stand-in for Xamarin.Forms.GoogleMaps: positions, boxes, spans and distances. Position and Bounds
// each keep a single public constructor whose parameters match their properties, so that Newtonsoft
// round-trips them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        /// <summary>
        /// Latitude and longitude are kept exactly as given in this stub, while the library's
        /// Position clamps them to -90..90 and -180..180.
        /// </summary>
        public Position(double latitude, double longitude, double elevation = 0)
        {
            Latitude = latitude;
            Longitude = longitude;
            Elevation = elevation;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double Elevation { get; }
    }

    public sealed class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }
        public Position NorthEast { get; }
        public Position NorthWest => new Position(NorthEast.Latitude, SouthWest.Longitude);
        public Position SouthEast => new Position(SouthWest.Latitude, NorthEast.Longitude);

        public bool Contains(Position position)
        {
            return SouthWest.Latitude <= position.Latitude && position.Latitude <= NorthEast.Latitude
                && SouthWest.Longitude <= position.Longitude && position.Longitude <= NorthEast.Longitude;
        }

        public static Bounds FromPinDescriptions(IEnumerable<PinDescription> points)
        {
            var positions = points.Select(p => p.Position).ToList();
            return new Bounds(
                new Position(positions.Min(p => p.Latitude), positions.Min(p => p.Longitude)),
                new Position(positions.Max(p => p.Latitude), positions.Max(p => p.Longitude)));
        }
    }

    public sealed class MapSpan
    {
        internal const double EarthRadiusMeters = 6371000;

        /// <summary>
        /// The two spans are kept as given in this stub, while the library's MapSpan clamps
        /// latitude degrees to at most 90 and longitude degrees to at most 180.
        /// </summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromPositions(IEnumerable<Position> positions)
        {
            var list = positions.ToList();
            double minLat = list.Min(p => p.Latitude), maxLat = list.Max(p => p.Latitude);
            double minLon = list.Min(p => p.Longitude), maxLon = list.Max(p => p.Longitude);
            return new MapSpan(new Position((minLat + maxLat) / 2, (minLon + maxLon) / 2), maxLat - minLat, maxLon - minLon);
        }

        /// <summary>A span reaching the radius north, south, east and west of the centre.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Meters / EarthRadiusMeters * 180 / Math.PI;
            return new MapSpan(center, latitudeDegrees, latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
        }
    }

    public struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }
}
