/*
 * Computes the great-circle distance with the haversine formula on a sphere of radius 6371 km. The
 * degree differences and both latitudes are converted to radians first.
 */
using System;

namespace Zenvador.NormeTia.Core.Helpers
{
    public static class Haversine
    {
        /// <summary>
        /// Great-circle distance in kilometres between two points given in degrees.
        /// </summary>
        public static double Calculate(double lat1, double lon1, double lat2, double lon2)
        {
            const double earthRadiusKm = 6371.0;
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // This is the Atan2 form of 2·asin(√a). For two equator points 90 degrees of longitude
            // apart, a is 0.5 and the result is 6371·π/2, about 10008 km.
            return earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
