using System;
using System.Collections.Generic;
using NormeTia.Core.Skia.Helpers;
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
