/*
 * Hosts a Google map with a SkiaSharp overlay canvas that redraws whenever the camera moves or
 * idles, or when a display flag changes. Camera events store the visible region and the camera
 * position. The paint handler passes these to a PositionConverter so geographic points become
 * surface pixels, then draws, flag by flag, the colored trail, kilometre markers, a legend and a
 * centre cross. The trail is thinned per zoom level: on a zoom change the source tracks are drawn
 * while their kept points are cached in zoomTracks, and later paints at the same zoom replay only
 * cached tracks whose bounds meet the view. A shared draw counter lets a long draw stop once a
 * newer paint pass has begun.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Extensions;
using Xamarin.Forms.Xaml;
using NormeTia.Core.Skia.Helpers;
using System.Collections.ObjectModel;

namespace NormeTia.Core.Skia.Presentation.Views.MapHost
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapHost : ContentView
	{
		private SKPicture _overlayPicture;
		private SKPaint _distanceTextPaint;
		private SKPaint _distanceTextBlackPaint;
		private SKPaint _gradientPathPaint;
		private SKPaint _gradientElevationProfilePathPaint;
		private SKPaint _legendTextPaint;
		private SKPaint _legendPathPaint;
		private SKPaint _distanceTextBluePaint;
		/// <summary>
		/// Zoom at which zoomTracks was last fully built; it starts at -1 so the first trail draw
		/// takes the rebuild path. It is set only after a rebuild runs to the end, so an aborted
		/// rebuild is redone on the next paint.
		/// </summary>
		private double zoomLevel = -1;
		private MapRegion _region;
		private CameraPosition _movingCameraPosition;
		private int _drawingCount;
		private bool _showMapElevationLine = false;
		private bool _showMapKmMarkers = false;
		private bool _showCenterCrossPoint = false;
		private bool _showMapWarnings = false;
		private bool _showLocationStatus = false;
		private bool _showMapLegend = false;
		private ObservableCollection<Pin> _pins;
		private PositionConverter _positionConverter;
		/// <summary>
		/// Counts paint passes. Each pass takes its own number through Interlocked.Increment, and
		/// the drawing methods stop as soon as the counter has moved past that number, because a
		/// newer pass has started.
		/// </summary>
		private long drawCount;
		private SKPicture _curvesPicture;
		/// <summary>
		/// Thinned trail for zoomLevel, one entry per source track in FullTrailPath order; the
		/// replay path relies on that order when it looks tracks up with IndexOf.
		/// </summary>
		private List<ZoomTrack> zoomTracks = new List<ZoomTrack>();
		private int maxSessionPointsIndex;
		/// <summary>
		/// Shared paint for km marker dots; StrokeAndFill with width 2 draws the dot about 1 pixel
		/// wider than its radius on each side.
		/// </summary>
		SKPaint _kmMarkerPaint = new SKPaint
		{
			Style = SKPaintStyle.StrokeAndFill,
			Color = Color.Black.ToSKColor(),
			StrokeWidth = 2
		};
		private float _pathWidth;
		public Map GoogleMapReference => GoogleMap;

		public MapHost()
		{
			InitializeComponent();
			// Runs before _pathWidth is set to 6, so the gradient paint built there takes the
			// field's default of 0; only the PathWidth setter rebuilds that paint with a new
			// width.
			InitializeMapResourcesIfNeeded();

			GoogleMap.CameraMoving += CameraMoving;
			GoogleMap.CameraIdled += CameraIdled;
			_pathWidth = 6;

			// Lets bindings declared in the XAML resolve against this view's own properties.
			this.BindingContext = this;
		}

		public ObservableCollection<Pin> Pins
		{
			get { return _pins; }
			set { _pins = value; }
		}

		public void OnDestroy()
		{
			// Removes the two camera handlers added in the constructor, so the map stops
			// invalidating this overlay.
			GoogleMap.CameraMoving -= CameraMoving;
			GoogleMap.CameraIdled -= CameraIdled;
		}

		public Color? DefaultLineColor { get; set; }

		public int DefaultLineWidth { get; set; }

		/// <summary>
		/// When the elevation line is on, the native polylines are made transparent and the overlay
		/// draws the colored trail in their place. When it is off, the polylines get
		/// DefaultLineColor, or their original color if that is null, at twice DefaultLineWidth. In
		/// both cases PathWidth is reset from DefaultLineWidth, which rebuilds the overlay's
		/// gradient paint.
		/// </summary>
		public bool ShowMapElevationLine
		{
			get { return _showMapElevationLine; }
			set
			{
				_showMapElevationLine = value;
				PathWidth = DefaultLineWidth;
				if (GoogleMapReference != null)
				if (GoogleMapReference.Tracks != null)
				{
					if (!_showMapElevationLine)
					{
						foreach (Polyline polyline in GoogleMapReference.Tracks)
						{
							polyline.StrokeColor = (DefaultLineColor == null)
								? polyline.StrokeColorOriginal
								: DefaultLineColor.Value;
							polyline.StrokeWidth = (DefaultLineWidth * 2);
						}
					}
					else
					{
						foreach (Polyline polyline in GoogleMapReference.Tracks)
						{
							polyline.StrokeColor = Color.Transparent;
							polyline.StrokeWidth = DefaultLineWidth;
						}
					}
				}
				GoogleMapReference.ReloadTracksColor();
				MapOverlay.InvalidateSurface();
			}
		}

		public void ReloadPins()
		{
			// The pins are reloaded on the map first; the overlay redraw is queued to the main
			// thread after that.
			GoogleMap.ReloadPins();
			Device.BeginInvokeOnMainThread(() => 
			{
				MapOverlay.InvalidateSurface();
			});
		}

		public bool ShowLocationStatus
		{
			get { return _showLocationStatus; }
			set
			{
				_showLocationStatus = value;
				MapOverlay.InvalidateSurface();
			}
		}

		public bool ShowMapLegend
		{
			get { return _showMapLegend; }
			set
			{
				_showMapLegend = value;
				MapOverlay.InvalidateSurface();
			}
		}

		public bool ShowMapKmMarkers
		{
			get { return _showMapKmMarkers; }
			set
			{
				_showMapKmMarkers = value;
				MapOverlay.InvalidateSurface();
			}
		}

		public bool ShowCenterCrossPoint
		{
			get { return _showCenterCrossPoint; }
			set
			{
				_showCenterCrossPoint = value;
				MapOverlay.InvalidateSurface();
			}
		}

		/// <summary>
		/// Setting the width replaces _gradientPathPaint with a new paint whose stroke width is the
		/// value passed through ToPixel; writing _pathWidth directly leaves the old paint in use.
		/// </summary>
		public float PathWidth
		{
			get { return _pathWidth; }
			set
			{
				_pathWidth = value;
				_gradientPathPaint = new SKPaint
				{
					Style = SKPaintStyle.Stroke,
					IsAntialias = true,
					StrokeWidth = _pathWidth.ToPixel(),
					StrokeCap = SKStrokeCap.Round,
					MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 2)
				};
			}
		}

		private SKPoint Point
		{
			get;
			set;
		}

		public List<SKColor> ElevationProfile { get; set; }

		private void InitializeMapResourcesIfNeeded()
		{
			_positionConverter = new PositionConverter();

			_distanceTextPaint = new SKPaint()
			{
				Color = SKColors.White,
				TextSize = 14.ToPixel(),
				Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
				IsAntialias = true
			};

			// The clone is made before the blur mask filter is added at the end of this method, so
			// the black copy stays sharp and only the white paint is blurred.
			_distanceTextBlackPaint = _distanceTextPaint.Clone();
			_distanceTextBlackPaint.Color = SKColors.Black;

			_distanceTextBluePaint = new SKPaint()
			{
				Color = SKColors.Blue,
				TextSize = 14.ToPixel(),
				Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
				IsAntialias = true
			};

			_gradientPathPaint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				StrokeWidth = _pathWidth.ToPixel(),
				StrokeCap = SKStrokeCap.Round,
				MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 2)
			};

			_gradientElevationProfilePathPaint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				StrokeWidth = 10.ToPixel(),
				StrokeCap = SKStrokeCap.Butt,
				MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 2)
			};

			_legendPathPaint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				StrokeWidth = 10.ToPixel(),
				StrokeCap = SKStrokeCap.Butt,
				MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 2)
			};

			_legendTextPaint = new SKPaint()
			{
				Color = SKColors.Black,
				TextSize = 14.ToPixel(),
				Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
				IsAntialias = true
			};

			// The blur sigma scales with text size as TextSize / 22; for example, 22-pixel text
			// gives a sigma of 1.
			_distanceTextPaint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, _distanceTextPaint.TextSize / 22);
		}


		/// <summary>
		/// Both camera handlers store the region and position that the paint handler needs and then
		/// request a redraw. This keeps the overlay following the map during a move and lets it
		/// settle on the final state when the camera idles.
		/// </summary>
		private void CameraMoving(object sender, CameraMovingEventArgs e)
		{
			_region = (sender as Map).Region;
			_movingCameraPosition = e.Position;
			MapOverlay.InvalidateSurface();
		}

		private void CameraIdled(object sender, CameraIdledEventArgs e)
		{
			_region = (sender as Map).Region;
			_movingCameraPosition = e.Position;
			MapOverlay.InvalidateSurface();
		}


		private void MapOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			Point = new SKPoint(600, 200);
			// Until a camera event arrives there is no region to project into, so nothing is drawn
			// and the draw counter stays unchanged.
			if (_region == null) return;
			// This pass's number; any later pass increments drawCount, which makes the helper
			// methods below stop early.
			var currentCount = System.Threading.Interlocked.Increment(ref drawCount);
			var info = e.Info;
			SKCanvas surfaceCanvas = e.Surface.Canvas;
			// This must run before any projection, because it sets the camera and surface size
			// that the converter's indexer uses to turn a LatLong into surface pixels.
			_positionConverter.UpdateCamera(_movingCameraPosition, new Size(info.Width, info.Height), SkiaHelper.PixelPerUnit);
			var zoom = GoogleMapReference.CameraPosition.Zoom;
			// The visible area is built from the region's far-left and near-right corners and is
			// used for track culling and for the km marker filter.
			var visibleBounds = GeoCalculation.BoundsToMapSpan(_region.FarLeft, _region.NearRight).ToBounds();
			// The overlay is cleared on every pass, so everything shown is redrawn from the
			// current state.
			surfaceCanvas.Clear();

			if (_showMapElevationLine) // If show elevation line then draw it permanently otherwise no elevation avail
				MapOnPaintSurface_Tracks(surfaceCanvas, visibleBounds, zoom, currentCount);

			if (_showMapKmMarkers)
				MapOnPaintSurface_KmMarkers(surfaceCanvas, visibleBounds, zoom, currentCount);

			if (_showMapLegend)
			{
				// The elevation legend goes with the elevation trail; otherwise the fixed color
				// key for trail kinds is shown.
				if (_showMapElevationLine)
					MapOnPaintSurface_DrawElevationLegend(surfaceCanvas, visibleBounds, zoom);
				else
					MapOnPaintSurface_DrawDefaultLegend(surfaceCanvas, visibleBounds, zoom);
			}

			if (_showCenterCrossPoint)
				MapOnPaintSurface_Draw_CenterCrossPoint(surfaceCanvas, visibleBounds, zoom, info);
		}

		/// <summary>
		/// Kept points of one source track at one zoom, together with that track's bounds for
		/// visibility culling and its NewStart flag, which breaks the line before it.
		/// </summary>
		public sealed class ZoomTrack
		{
			public bool NewStart { get; set; }
			public List<ZoomPoint> ZoomPoints { get; set; }
			public Bounds Bounds { get; set; }
		}


		/// <summary>
		/// One kept trail point and the color it is drawn with.
		/// </summary>
		public class ZoomPoint
		{
			public LatLong Location { get; set; }
			public SKColor Color { get; set; }
		}

		/// <summary>
		/// Overlap test that compares the distance between box centres with half the sum of the box
		/// sizes. Both sides are doubled, so no halving is needed. For example, longitudes -1..1
		/// and 1.5..3 give centreDistanceX = |0 - 4.5| = 4.5 and widths = 2 + 1.5 = 3.5, so the
		/// boxes do not intersect. Touching edges count as intersecting.
		/// </summary>
		private bool DoBoundingBoxesIntersect(Bounds bb1, Bounds bb2)
		{
			var bb1_nw_x = bb1.NorthWest.Longitude;
			var bb1_nw_y = bb1.NorthWest.Latitude;
			var bb1_se_x = bb1.SouthEast.Longitude;
			var bb1_se_y = bb1.SouthEast.Latitude;
			var bb2_nw_x = bb2.NorthWest.Longitude;
			var bb2_nw_y = bb2.NorthWest.Latitude;
			var bb2_se_x = bb2.SouthEast.Longitude;
			var bb2_se_y = bb2.SouthEast.Latitude;

			var centreDistanceX = Math.Abs(((bb1_nw_x + bb1_se_x) - bb2_nw_x) - bb2_se_x);
			var centreDistanceY = Math.Abs(((bb1_nw_y + bb1_se_y) - bb2_nw_y) - bb2_se_y);
			var widths = (bb1_se_x - bb1_nw_x) + (bb2_se_x - bb2_nw_x);
			var heights = (bb1_nw_y - bb1_se_y) + (bb2_nw_y - bb2_se_y);

			return (centreDistanceX <= widths) && (centreDistanceY <= heights);
		}

		/// <summary>
		/// Draws the trail as short lines, each shaded from the previous kept point's color to the
		/// next one, by one of two paths. After a zoom change it walks every point of
		/// FullTrailPath, drawing and caching a point only when it lies more than pointRange pixels
		/// from the last kept point on either axis. At an unchanged zoom it replays the cached
		/// points of tracks that meet the view, so pans skip the thinning work.
		/// </summary>
		private void MapOnPaintSurface_Tracks(SKCanvas surfaceCanvas, Bounds visibleBounds, double currentZoom, long currentCount)
		{
			if (_region == null) return;

			if (GoogleMapReference.FullTrailPath == null)
				return;

			var tracks = GoogleMapReference.FullTrailPath;
			var previousColor = SKColor.Empty;
			// The thinning distance is 4 units at zoom 8 and above and 2 below. For example, if
			// pointRange came to 8 pixels and the last kept point is at (100,100), a point at
			// (105,103) is skipped and one at (109,100) is kept.
			int pointSize = 4;
			if (currentZoom < 8)
				pointSize = 2;
			var pointRange = pointSize.ToPixel();
			var lastKeptPoint = SKPoint.Empty;

			if (zoomLevel != currentZoom)
			{
				zoomTracks = new List<ZoomTrack>();
				foreach (var item in tracks)
				{
					// Returning here leaves zoomTracks part-built with zoomLevel unchanged, so the
					// next pass rebuilds it from the start.
					if (currentCount != drawCount) return;

					ZoomTrack currentZoomTrack = new ZoomTrack()
					{
						Bounds = item.Bounds,
						NewStart = item.NewStart,
						ZoomPoints = new List<ZoomPoint>()
					};
					// A new start clears the last kept point so that no line joins this track to
					// the one before it.
					if (item.NewStart)
					{
						lastKeptPoint = SKPoint.Empty;
						previousColor = SKColor.Empty;
					}

					var points = item.Points;

					for (int i = 0; i < points.Count(); i++)
					{
						var point = points[i];
						var next = point.Position.ToLatLong() != LatLong.Empty
							? _positionConverter[point.Position.ToLatLong()].ToSKPoint()
							: SKPoint.Empty;
						var currentColor = point.MapPointSKColor;

						// While lastKeptPoint is Empty, which is (0,0), a point rarely lies within
						// range of it, so the first point of a run is usually kept but only starts
						// the line.
						bool shouldDraw = (Math.Abs(next.X - lastKeptPoint.X) > pointRange
									|| Math.Abs(next.Y - lastKeptPoint.Y) > pointRange);

						// A line needs both ends. An empty position yields SKPoint.Empty, and once
						// kept it becomes lastKeptPoint and breaks the line until the next real
						// point.
						if (lastKeptPoint != SKPoint.Empty && next != SKPoint.Empty && shouldDraw)
						{
							using (var shader = SKShader.CreateLinearGradient(lastKeptPoint, next
									, new[] { previousColor, currentColor }, null, SKShaderTileMode.Clamp))
							{
								// The shader is attached only for this one line and cleared before
								// it is disposed, because every segment shares the same paint.
								_gradientPathPaint.Shader = shader;
								surfaceCanvas.DrawLine(lastKeptPoint.X, lastKeptPoint.Y, next.X, next.Y, _gradientPathPaint);
								_gradientPathPaint.Shader = null;
							}
						}
						if (shouldDraw)
						{
							lastKeptPoint = next;
							previousColor = currentColor;
							currentZoomTrack.ZoomPoints.Add(new ZoomPoint()
							{
								Location = point.Position.ToLatLong(),
								Color = previousColor
							});
						}
					}

					zoomTracks.Add(currentZoomTrack);
				}
				zoomLevel = currentZoom;
			}
			else
			{
				// Only tracks whose cached bounds touch the visible bounds and that kept at least
				// one point are replayed.
				List<ZoomTrack> filteredZoomTracks = zoomTracks
					.Where(x => DoBoundingBoxesIntersect(x.Bounds, visibleBounds)
						&& x.ZoomPoints.Count > 0)
					.ToList();
				if (filteredZoomTracks.Count() == 0) return;

				var lastColor = filteredZoomTracks.FirstOrDefault().ZoomPoints.FirstOrDefault().Color;
				var nextPoint = filteredZoomTracks.FirstOrDefault().ZoomPoints.FirstOrDefault().Location != LatLong.Empty
							? _positionConverter[filteredZoomTracks.FirstOrDefault().ZoomPoints.FirstOrDefault().Location].ToSKPoint()
							: SKPoint.Empty;
				var lastPoint = nextPoint;
				// Index in zoomTracks of the last replayed track; -1 makes the first range check
				// cover every track before the first visible one.
				var lastIndex = -1;

				foreach (var track in filteredZoomTracks)
				{

					if (currentCount != drawCount) return;

					// This matches the break in the rebuild path. A track without NewStart
					// continues from the last point of the track before it in the filtered list,
					// unless a track left out between them has points or a new start of its own.
					var index = zoomTracks.IndexOf(track);
					if (track.NewStart || zoomTracks.GetRange(lastIndex + 1, index - lastIndex - 1).Any(x => x.NewStart || x.ZoomPoints.Count > 0))
					{
						// A restart puts lastPoint on the track's first point, so the first
						// segment drawn for that track has zero length.
						lastColor = track.ZoomPoints.FirstOrDefault().Color;
						nextPoint = track.ZoomPoints.FirstOrDefault().Location != LatLong.Empty 
							? _positionConverter[track.ZoomPoints.FirstOrDefault().Location].ToSKPoint() 
							: SKPoint.Empty;
						lastPoint = nextPoint;
					}
					lastIndex = index;

					foreach (var point in track.ZoomPoints)
					{
						if (currentCount != drawCount) return;

						nextPoint = point.Location != LatLong.Empty
							? _positionConverter[point.Location].ToSKPoint()
							: SKPoint.Empty;
						// As in the rebuild path, an empty point breaks the line.
						if (lastPoint != SKPoint.Empty && nextPoint != SKPoint.Empty)
						using (var shader = SKShader.CreateLinearGradient(lastPoint, nextPoint
								, new[] { lastColor, point.Color }, null, SKShaderTileMode.Clamp))
						{
							_gradientPathPaint.Shader = shader;
							surfaceCanvas.DrawLine(lastPoint.X, lastPoint.Y, nextPoint.X, nextPoint.Y, _gradientPathPaint);
							_gradientPathPaint.Shader = null;
						}

						lastPoint = nextPoint;
						lastColor = point.Color;
					}
				}
			}
		}


		/// <summary>
		/// Records the legend once into _curvesPicture and draws that picture on later passes.
		/// Nothing here clears it, so later changes to ElevationProfile do not show in the legend.
		/// Each profile color is a 1-pixel step along y = 60 starting at x = 20, so a 400-color
		/// profile ends at x = 420, under the right-hand tick.
		/// </summary>
		private void MapOnPaintSurface_DrawElevationLegend(SKCanvas surfaceCanvas, Bounds visibleBounds, double currentZoom)
		{
			if (ElevationProfile == null)
				return;

			if (_curvesPicture == null)
			{
				SKPictureRecorder recorder = new SKPictureRecorder();
				var canvas = recorder.BeginRecording(new SKRect(5, 10, 450, 18));
				canvas.DrawRect(new SKRect(5, 10, 450, 10 + 170), new SKPaint() { Color = SKColors.Black.WithAlpha(80) });
				SKPoint start = new SKPoint(20, 30 + 30);
				var previousColor = ElevationProfile.FirstOrDefault();
				foreach (SKColor color in ElevationProfile)
				{
					var end = new SKPoint(start.X + 1, start.Y);

					using (var shader = SKShader.CreateLinearGradient(start, end
							, new SKColor[] { previousColor, color }, null, SKShaderTileMode.Clamp))
					{
						_gradientElevationProfilePathPaint.Shader = shader;
						canvas.DrawLine(start.X, start.Y, end.X, end.Y, _gradientElevationProfilePathPaint);
						_gradientElevationProfilePathPaint.Shader = null;
					}

					start = end;
					previousColor = color;
				}

				// _legendPathPaint is shared with the default legend, so each legend sets its own
				// color and width before drawing.
				_legendPathPaint.Color = SKColor.Parse("#000000");
				_legendPathPaint.StrokeWidth = 1;

				canvas.DrawLine(new SKPoint(20, 30 + 17), new SKPoint(20, 30 + 120), _legendPathPaint);
				canvas.DrawLine(new SKPoint(220, 30 + 17), new SKPoint(220, 30 + 70), _legendPathPaint);
				canvas.DrawLine(new SKPoint(420, 30 + 17), new SKPoint(420, 30 + 120), _legendPathPaint);

				canvas.DrawText("0m", 25, 30 + 120, _legendTextPaint);
				canvas.DrawText("1000m", 160, 30 + 100, _legendTextPaint);
				canvas.DrawText("2000m", 300, 30 + 120, _legendTextPaint);

				_curvesPicture = recorder.EndRecording();
				recorder.Dispose();
			}

			surfaceCanvas.DrawPicture(_curvesPicture);
		}

		/// <summary>
		/// Draws a circle of radius 20 with a 40-pixel cross through the surface centre, in raw
		/// surface pixels. Integer division places it at (540, 960) on a 1080×1920 surface.
		/// </summary>
		private void MapOnPaintSurface_Draw_CenterCrossPoint(SKCanvas surfaceCanvas, Bounds visibleBounds, double currentZoom
			, SKImageInfo info)
		{
			using var paint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				Color = Color.Black.ToSKColor(),
				StrokeWidth = 5
			};
			surfaceCanvas.DrawCircle(
				new SKPoint((info.Width / 2), (info.Height / 2)),
				20,
				paint);

			surfaceCanvas.DrawLine(
				new SKPoint((info.Width / 2) - 20, (info.Height / 2)),
				new SKPoint((info.Width / 2) + 20, (info.Height / 2)),
				paint);

			surfaceCanvas.DrawLine(
				new SKPoint((info.Width / 2), (info.Height / 2)-20),
				new SKPoint((info.Width / 2), (info.Height / 2)+20),
				paint);
			}

		/// <summary>
		/// Drawn fresh on every pass: a translucent panel, then four 10-unit color swatches, each
		/// with a label whose baseline sits 10 pixels below its swatch line.
		/// </summary>
		private void MapOnPaintSurface_DrawDefaultLegend(SKCanvas surfaceCanvas, Bounds visibleBounds, double currentZoom)
		{
			using (var backgroundPaint = new SKPaint() { Color = SKColors.Black.WithAlpha(80) })
				surfaceCanvas.DrawRect(new SKRect(5, 10, 450, 200), backgroundPaint);

			_legendPathPaint.StrokeWidth = 10.ToPixel();
			_legendPathPaint.Color = SKColor.Parse("#ffff00");

			surfaceCanvas.DrawLine(new SKPoint(15, 40), new SKPoint(110, 40), _legendPathPaint);

			_legendPathPaint.Color = SKColor.Parse("#ff0000");

			surfaceCanvas.DrawLine(new SKPoint(15, 80), new SKPoint(110, 80), _legendPathPaint);

			_legendPathPaint.Color = SKColor.Parse("#0070ff");

			surfaceCanvas.DrawLine(new SKPoint(15, 120), new SKPoint(110, 120), _legendPathPaint);

			_legendPathPaint.Color = SKColor.Parse("#a900e6");

			surfaceCanvas.DrawLine(new SKPoint(15, 160), new SKPoint(110, 160), _legendPathPaint);

			surfaceCanvas.DrawText("Main Trail", 120, 50, _legendTextPaint);
			surfaceCanvas.DrawText("Road (use caution)", 120, 90, _legendTextPaint);
			surfaceCanvas.DrawText("Water Crossing", 120, 130, _legendTextPaint);
			surfaceCanvas.DrawText("Bypass", 120, 170, _legendTextPaint);
		}

		/// <summary>
		/// Draws a dot and a label for each kilometre pin inside the visible bounds, thinned by
		/// zoom so that only pins whose KM is a multiple of modValue are kept. For example, zoom
		/// 9.7 gives modValue 20, so pins at KM 20, 40 and 60 appear. At zoom 13 and above modValue
		/// stays 1 and every pin in view is drawn.
		/// </summary>
		private void MapOnPaintSurface_KmMarkers(SKCanvas surfaceCanvas, Bounds visibleBounds, double currentZoom, long currentCount)
		{
			if (_region == null) return;
			if (GoogleMapReference.PinsKM == null) return;
			if (currentCount != drawCount) return;

			var modValue = 1;
			if (currentZoom >= 10.5 && currentZoom < 13) modValue = 5;
			else if (currentZoom >= 10 && currentZoom < 10.5) modValue = 10;
			else if (currentZoom >= 9.5 && currentZoom < 10) modValue = 20;
			else if (currentZoom >= 9 && currentZoom < 9.5) modValue = 25;
			else if (currentZoom >= 8.5 && currentZoom < 9) modValue = 25;
			else if (currentZoom >= 8 && currentZoom < 8.5) modValue = 50;
			else if (currentZoom >= 7 && currentZoom < 8) modValue = 100;
			else if (currentZoom < 7) modValue = 250;

			// The box test is inclusive on all four sides, between the SouthWest and NorthEast
			// corners.
			var pinsKM = GoogleMapReference.PinsKM
					.Where(x => visibleBounds.SouthWest.Longitude <= x.Position.Longitude
						&& x.Position.Longitude <= visibleBounds.NorthEast.Longitude
						&& visibleBounds.SouthWest.Latitude <= x.Position.Latitude
						&& x.Position.Latitude <= visibleBounds.NorthEast.Latitude
						&& (x.KM % modValue == 0)
					).ToArray();

			var count = pinsKM.Count();
			float labelOffset = 20.ToPixel();
			for (int x = 0; x < count; x++)
			{
				if (currentCount != drawCount) return;
				var markerPoint = _positionConverter[pinsKM[x].Position.ToLatLong()].ToSKPoint();

				surfaceCanvas.DrawCircle(markerPoint, 10, _kmMarkerPaint);

				// The label sits labelOffset pixels below the dot's centre, on the same x.
				markerPoint.Y = markerPoint.Y + labelOffset;
				_distanceTextBlackPaint.Color = SKColors.Black;
				surfaceCanvas.DrawText(
					pinsKM[x].Label,
					markerPoint.X,
					markerPoint.Y,
					_distanceTextBlackPaint);
			}
		}
	}
}
