using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace NormeTia.Core.Skia.Helpers
{
	/// <summary>
	/// Turns a LatLong into a pixel on the overlay surface, the same way the map draws it: spherical
	/// Web Mercator at the camera's (fractional) zoom, tiles of 256 * density pixels, north up, with
	/// the camera target at the centre of the surface.
	/// </summary>
	public class PositionConverter
	{
		private const double EarthRadius = 6378137;
		private double _zoom;
		private double _pixelDensity = 1;
		private Point _topLeft;

		public void UpdateCamera(CameraPosition camera, Size mapSizePx, float pixelDensity)
		{
			_zoom = camera.Zoom;
			_pixelDensity = pixelDensity;
			var target = WorldPx(new LatLong(camera.Target.Latitude, camera.Target.Longitude));
			_topLeft = new Point(target.X - mapSizePx.Width / 2, target.Y - mapSizePx.Height / 2);
		}

		public Point this[LatLong location]
		{
			get
			{
				var world = WorldPx(location);
				return new Point(world.X - _topLeft.X, world.Y - _topLeft.Y);
			}
		}

		// Pixels from the top-left corner of the world (180W, the top of the Mercator square).
		private Point WorldPx(LatLong location)
		{
			var arc = 2 * Math.PI * EarthRadius / (Math.Pow(2, _zoom) * 256 * _pixelDensity);
			var lambda = location.Longitude * Math.PI / 180;
			var sin = Math.Sin(location.Latitude * Math.PI / 180);
			var x = (Math.PI * EarthRadius + EarthRadius * lambda) / arc;
			var y = (Math.PI * EarthRadius - EarthRadius / 2 * Math.Log((1 + sin) / (1 - sin))) / arc;
			return new Point(x, y);
		}
	}
}
