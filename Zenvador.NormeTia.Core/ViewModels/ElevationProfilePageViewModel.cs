/*
 * Builds an elevation-versus-distance series from the locally stored track sections. It exposes a
 * distance window of that series for a chart with fixed numeric axes. LoadData rebuilds Data and
 * then selects the first window. SetRange has nothing to filter until LoadData has run.
 */
namespace Zenvador.NormeTia.Core.ViewModels
{
    using Zenvador.NormeTia.Core.Models;
    using Zenvador.NormeTia.Core.Helpers;
    using System.Linq;
    using System.Collections.Generic;
    using System;
    using Zenvador.NormeTia.Core.Services;
    using System.Threading.Tasks;
    using Syncfusion.SfChart.XForms;

    public class ElevationProfilePageViewModel : ViewModelBaseModel
    {
        /// <summary>
        /// Only SubSetData goes through SetProperty. Data is cleared and refilled in place.
        /// </summary>
        List<ElevationPoint> _SubSetData;
        public List<ElevationPoint> Data
        {
            get; set;
        }

        public ChartAxis PrimaryAxis
        {
            get; internal set;
        }

        public RangeAxisBase SecoundaryAxis
        {
            get; internal set;
        }
        public List<ElevationPoint> SubSetData
        {
            get => _SubSetData;

            set => SetProperty(ref _SubSetData, value);
        }

        public ElevationProfilePageViewModel()
        {
            PrimaryAxis = new NumericalAxis()
            {
                Minimum = 0,
                Maximum = 3300,
                Interval = 10,
                ShowTrackballInfo = true,
                ZoomPosition = 0.0,
                ZoomFactor = 0.0166112956810631
            };

            SecoundaryAxis = new NumericalAxis()
            {
                Minimum = 0,
                Maximum = 2000,
                Interval = 100,
                ShowTrackballInfo = true
            };

            Data = new List<ElevationPoint>();
            SubSetData = new List<ElevationPoint>();
        }

        public async Task LoadData()
        {
            Data.Clear();
            var list = await AppService.Database.GetAllLocalTrackEntityAsync();

            double prevLat = 0;
            double prevLng = 0;
            double kmTotal = 0;
            decimal decTotal = 0;
            // Sections are walked in TrackOrder. Each one restarts its distance count at its own
            // FromKm, so no distance carries over between sections.
            foreach (var item in list.OrderBy(o => o.TrackOrder))
            {
                if (item.HazardZone == true)
                {
                    continue;
                }
                // A section whose FromKm equals its ToKm has no length to plot.
                if ((item.FromKm == item.ToKm))
                {
                    continue;
                }

                // The first decoded point measures zero distance from itself, so it is plotted at
                // FromKm.
                var path = GoogleMapsPolylineConverter.Decode(item.EncodedPath);
                prevLat = path.First().Lat;
                prevLng = path.First().Lng;
                kmTotal = Convert.ToDouble(item.FromKm);

                decTotal += item.LengthKm;

                var distanceBetweenPoints = 0.0;

                foreach (var location in path)
                {
                    var distance = Haversine.Calculate(prevLat, prevLng, location.Lat, location.Lng);

                    kmTotal += distance;

                    // Example: with FromKm 10, ToKm 12 and points 0.5 km apart, points are added
                    // at 10, 10.5, 11 and 11.5. The point that reaches 12 is not added.
                    if (kmTotal >= Convert.ToDouble(item.ToKm))
                    {
                        continue;
                    }

                    Data.Add(new ElevationPoint()
                    {
                        Elevation = location.Elevation,
                        KM = kmTotal
                    });

                    kmTotal += distanceBetweenPoints;

                    prevLat = location.Lat;
                    prevLng = location.Lng;
                }                
            }

            SetRange(0, 50);
        }

        internal void SetRange(double start, double end)
        {
            // Both ends are inclusive, so SetRange(0, 50) keeps a point at exactly 50 km.
            SubSetData = Data.Where(d => d.KM >= start && d.KM <= end).ToList();
        }
    }
}
