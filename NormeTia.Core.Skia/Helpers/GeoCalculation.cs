using System;
using Xamarin.Forms.GoogleMaps;

namespace NormeTia.Core.Skia.Helpers
{
	public static class GeoCalculation
	{
		private const double EarthRadiusMeters = 6371000;

		/// <summary>
		/// A span centred between two opposite corners, reaching half the diagonal each way, so it
		/// holds the whole box whichever pair of corners (NW/SE or SW/NE) is given.
		/// </summary>
		public static MapSpan BoundsToMapSpan(Position a, Position b)
		{
			var center = new Position((a.Latitude + b.Latitude) / 2, (a.Longitude + b.Longitude) / 2);
			var radius = Haversine(a, b) / 2;
			return MapSpan.FromCenterAndRadius(center, Distance.FromMeters(radius));
		}

		// Great-circle distance in metres.
		private static double Haversine(Position a, Position b)
		{
			var dLat = (b.Latitude - a.Latitude) * Math.PI / 180;
			var dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
			var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
				+ Math.Cos(a.Latitude * Math.PI / 180) * Math.Cos(b.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 2 * EarthRadiusMeters * Math.Asin(Math.Sqrt(h));
		}
	}
}
