using Xamarin.Forms.GoogleMaps;

namespace Zenvador.NormeTia.Core.Helpers
{
    public static class Exten
    {
        /// <summary>
        /// True when the position lies inside the box given by its south-west and north-east
        /// corners, edges included.
        /// </summary>
        public static bool IsWithin(this Position position, Position southWest, Position northEast)
        {
            return position.Latitude >= southWest.Latitude && position.Latitude <= northEast.Latitude
                && position.Longitude >= southWest.Longitude && position.Longitude <= northEast.Longitude;
        }
    }
}
