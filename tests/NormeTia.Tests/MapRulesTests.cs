using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NormeTia.Core.Skia.Helpers;
using NormeTia.Core.Skia.Presentation.Views.MapHost;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Extensions;
using Xunit;

namespace NormeTia.Tests
{
    // Rules of the map overlay (NormeTia.Core.Skia.Helpers): where a position lands on the canvas,
    // which box is kept when culling, and how elevations are coloured.
    public class MapRulesTests
    {
        static readonly CameraPosition Camera = new CameraPosition(new Position(-34.45, 172.68), 13);

        /// <summary>A new MapHost set up and moved to Camera; its overlay as the last (same zoom) paint left it.</summary>
        static SKBitmap Overlay(Action<MapHost> setUp)
        {
            _ = AppHost.Data;
            var host = new MapHost();
            setUp(host);
            host.GoogleMapReference.MoveCamera(CameraUpdateFactory.NewCameraPosition(Camera));
            var overlay = (SKCanvasView)typeof(MapHost).GetField("MapOverlay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host);
            return SKBitmap.FromImage(overlay.LastImage);
        }

        static Track Track(bool newStart, params Position[] positions) => new Track
        {
            NewStart = newStart,
            Points = positions.Select(p => new PinDescription { Position = p, MapPointColor = Color.Green }).ToArray(),
            Bounds = Bounds.FromPinDescriptions(positions.Where(p => p.ToLatLong() != LatLong.Empty).Select(p => new PinDescription { Position = p }))
        };

        [Fact]
        public void ElevationLineAtTheSameZoomBreaksAtEmptyPointsAndSkippedTracks()
        {
            _ = AppHost.Data; // the app's start sets the display density the overlay draws with
            var converter = new PositionConverter();
            converter.UpdateCamera(Camera, new Size(1080, 1920), SkiaHelper.PixelPerUnit);
            var a = new Position(-34.44, 172.67);
            var b = new Position(-34.44, 172.675);
            var c = new Position(-34.44, 172.685);
            Func<SKBitmap, Position, byte> alpha = (bitmap, p) => bitmap.GetPixel((int)converter[p.ToLatLong()].X, (int)converter[p.ToLatLong()].Y).Alpha;
            Action<MapHost, List<Track>> line = (host, tracks) =>
            {
                host.DefaultLineWidth = 6;
                host.ShowMapElevationLine = true;
                host.GoogleMapReference.FullTrailPath = tracks;
            };

            // A point without a position leaves a gap, no line to the top-left corner.
            var gap = Overlay(host => line(host, new List<Track> { Track(true, a, b, new Position(), c, new Position(-34.44, 172.69)) }));
            Assert.NotEqual(0, alpha(gap, new Position(-34.44, 172.6725)));
            Assert.Equal(0, gap.GetPixel(2, 2).Alpha);
            Assert.Equal(0, alpha(gap, new Position(-34.44, 172.68)));

            // A track off screen between two that go on from it is not bridged by a straight line.
            var skipped = Overlay(host => line(host, new List<Track>
            {
                Track(true, a, b), Track(false, new Position(-34.25, 172.675), new Position(-34.25, 172.685)), Track(false, c, new Position(-34.44, 172.69))
            }));
            Assert.NotEqual(0, alpha(skipped, new Position(-34.44, 172.6875)));
            Assert.Equal(0, alpha(skipped, new Position(-34.44, 172.68)));
        }

        [Fact]
        public void KmMarkerLabelIsDrawnSharp()
        {
            var overlay = Overlay(host =>
            {
                host.GoogleMapReference.PinsKM = new List<PinDescription> { new PinDescription { Position = Camera.Target, KM = 5, Label = "KM 5" } };
                host.ShowMapKmMarkers = true;
            });

            // The label is drawn below the marker; its strokes are solid black in the middle.
            var label = Enumerable.Range(540, 120).SelectMany(x => Enumerable.Range(975, 40).Select(y => overlay.GetPixel(x, y))).ToList();
            Assert.Contains(label, p => p.Alpha == 255);
        }

        [Fact]
        public void CameraTargetLandsAtCanvasCentre()
        {
            var converter = new PositionConverter();
            converter.UpdateCamera(new CameraPosition(new Position(-41.29, 174.78), 12.35), new Size(1080, 1920), 2f);

            var p = converter[new LatLong(-41.29, 174.78)];

            Assert.Equal(540, p.X, 6);
            Assert.Equal(960, p.Y, 6);
        }

        [Fact]
        public void OneDegreeAtTheEquatorIsAKnownPixelOffsetAtZoom3()
        {
            // At zoom 3 and density 2 the world is 256 * 2 * 2^3 = 4096 px wide, so one degree of
            // longitude is 4096 / 360 px; at the equator a degree north is as long (Mercator keeps
            // angles) and goes up the canvas.
            var converter = new PositionConverter();
            converter.UpdateCamera(new CameraPosition(new Position(0, 10), 3), new Size(1000, 1000), 2f);

            var p = converter[new LatLong(1, 11)];

            Assert.Equal(500 + 4096 / 360.0, p.X, 6);
            Assert.Equal(500 - 4096 * Math.Log(Math.Tan(Math.PI / 4 + Math.PI / 360)) / (2 * Math.PI), p.Y, 6);
        }

        [Fact]
        public void CullingBoxHoldsTheWholeVisibleRegion()
        {
            // MapHost culls tracks and km markers with BoundsToMapSpan(FarLeft, NearRight).ToBounds().
            var nw = new Position(-40.8, 174.0);
            var se = new Position(-42.2, 175.6);

            var box = GeoCalculation.BoundsToMapSpan(nw, se).ToBounds();

            Assert.True(box.Contains(nw));
            Assert.True(box.Contains(se));
            Assert.True(box.Contains(new Position(se.Latitude, nw.Longitude)));
            Assert.True(box.Contains(new Position(nw.Latitude, se.Longitude)));
        }

        [Fact]
        public void EffortColourRunsBetweenSpansAndStopsAtTheLast()
        {
            var computer = new EffortComputer(new List<EffortSpan>
            {
                new EffortSpan(0f, Color.Black, "LOW"),
                new EffortSpan(0.5f, Color.White, "MID"),
                new EffortSpan(0.9f, Color.Red, "MAX")
            }, 2000d);

            var halfway = computer.GetColor(500, 2000);
            var between = computer.GetColor(1400, 2000);

            Assert.Equal(0.5, halfway.R, 6);
            Assert.Equal(0.5, halfway.G, 6);
            Assert.Equal(0.5, halfway.B, 6);
            Assert.Equal(1, between.R, 6);
            Assert.Equal(0.5, between.G, 5);
            Assert.Equal(Color.Red, computer.GetColor(1800, 2000));
            Assert.Equal(Color.Red, computer.GetColor(2500, 2000));
        }

        [Fact]
        public void UnsetPositionIsEmptyAndARealOneIsNot()
        {
            var unset = new Position().ToLatLong();

            Assert.True(unset == LatLong.Empty);
            Assert.False(unset != LatLong.Empty);
            Assert.True(new Position(-41.29, 174.78, 120).ToLatLong() != LatLong.Empty);
            Assert.Equal(new LatLong(-41.29, 174.78), new Position(-41.29, 174.78, 120).ToLatLong());
        }
    }
}
