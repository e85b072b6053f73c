// Stand-in for Xamarin.Forms.GoogleMaps.Extensions: MapSpan to Bounds.
namespace Xamarin.Forms.GoogleMaps.Extensions
{
    public static class MapSpanExtensions
    {
        public static Bounds ToBounds(this MapSpan self)
        {
            var c = self.Center;
            return new Bounds(
                new Position(c.Latitude - self.LatitudeDegrees / 2, c.Longitude - self.LongitudeDegrees / 2),
                new Position(c.Latitude + self.LatitudeDegrees / 2, c.Longitude + self.LongitudeDegrees / 2));
        }
    }
}
