namespace NormeTia.Core.Skia.Helpers
{
	/// <summary>
	/// Device density for the overlay: sizes in the drawing code are in device-independent units and
	/// are turned into surface pixels with ToPixel.
	/// </summary>
	public static class SkiaHelper
	{
		public static float PixelPerUnit { get; private set; } = 1f;

		public static void Initialize(float pixelsPerUnit)
		{
			PixelPerUnit = pixelsPerUnit;
		}

		public static float ToPixel(this int dip)
		{
			return dip * PixelPerUnit;
		}

		public static float ToPixel(this float dip)
		{
			return dip * PixelPerUnit;
		}
	}
}
