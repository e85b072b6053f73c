using System;
using Xamarin.Forms.GoogleMaps;

namespace NormeTia.Core.Skia.Helpers
{
	/// <summary>
	/// A latitude/longitude pair in degrees. Empty is (0,0), which is also what an unset Position
	/// turns into, so the "!= LatLong.Empty" guards skip points that were never given.
	/// </summary>
	public struct LatLong : IEquatable<LatLong>
	{
		public static readonly LatLong Empty = new LatLong(0, 0);

		public LatLong(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }

		public double Longitude { get; }

		public bool Equals(LatLong other)
		{
			return Latitude == other.Latitude && Longitude == other.Longitude;
		}

		public override bool Equals(object obj)
		{
			return obj is LatLong other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 397);
		}

		public static bool operator ==(LatLong a, LatLong b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(LatLong a, LatLong b)
		{
			return !a.Equals(b);
		}
	}

	public static class LatLongExtensions
	{
		/// <summary>
		/// The elevation is dropped; (0,0) becomes LatLong.Empty.
		/// </summary>
		public static LatLong ToLatLong(this Position position)
		{
			if (position.Latitude == 0 && position.Longitude == 0)
				return LatLong.Empty;
			return new LatLong(position.Latitude, position.Longitude);
		}
	}
}
