/*
 * Shows an elevation profile as an area chart, with a slider that moves a fixed-width window along
 * the X axis. On each appearance OnAppearing loads the view model's data, rebuilds the chart and
 * slider inside slayout, and wires up the zoom, scroll and slider handlers. Moving the slider
 * clamps its value to 25–3300 and sets rangeStart and rangeEnd 25 either side. It then moves the
 * chart's zoom position and asks the view model for a data subset padded by a further 25 on each
 * side. Scrolling the chart moves the slider back, and the zoom handlers keep the primary axis
 * zoom factor at or below 0.016611.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Models;


namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElevationProfilePage : ContentPage
    {
        ElevationProfilePageViewModel viewModel;
        SfChart chart;
        Slider elevationSlider;
        /// <summary>
        /// The visible window runs from rangeStart to rangeEnd, is 50 units wide and is centred on
        /// rangeMid. The starting values match a slider value of 25.
        /// </summary>
        double rangeMid = 25;
        double rangeStart = 0;
        double rangeEnd = 50;
        /// <summary>
        /// Turns a slider-scale position into a chart zoom position. For example, position 3300
        /// gives 1.0 and position 1650 gives 0.5.
        /// </summary>
        double ZoomPoint = 0.00030303030303030303; // (1/3300)
        public ElevationProfilePage()
        {   
            // The chart is created once and reused on every appearance, which is why OnAppearing
            // clears its series and behaviors instead of making a new chart.
            chart = new SfChart();
            BindingContext = viewModel = new ElevationProfilePageViewModel();
            elevationSlider = new Slider();
            InitializeComponent();

        }

        /// <summary>
        /// Runs on every appearance and builds the layout afresh, so it holds one chart, series and
        /// slider; the event handlers are removed before being added to prevent double subscription.
        /// </summary>
        protected async override void OnAppearing()
        {

            
            // The data is awaited before the layout is cleared, so the previous chart stays on
            // screen while loading.
            await viewModel.LoadData();
            this.slayout.Children.Clear();
            chart.Series.Clear();
            chart.ChartBehaviors.Clear();
            elevationSlider = new Slider();
            

            chart.PrimaryAxis = viewModel.PrimaryAxis;
            chart.SecondaryAxis = viewModel.SecoundaryAxis;
            chart.ZoomStart -= Chart_ZoomStart; chart.ZoomStart += Chart_ZoomStart;
            chart.ZoomEnd -= Chart_ZoomEnd; chart.ZoomEnd += Chart_ZoomEnd;
            chart.Scroll -= Chart_Scroll; chart.Scroll += Chart_Scroll;
            chart.ZoomDelta -= Chart_ZoomDelta; chart.ZoomDelta += Chart_ZoomDelta;
            elevationSlider.ValueChanged -= ElevationSlider_ValueChanged; elevationSlider.ValueChanged += ElevationSlider_ValueChanged;
            var areaSeries = new AreaSeries() {};
            BindingContext = viewModel;
            // ItemsSource binds to SubSetData on the view model, which SetRange changes. X values
            // come from KM and Y values from Elevation.
            areaSeries.SetBinding(ChartSeries.ItemsSourceProperty, "SubSetData");
            areaSeries.XBindingPath = "KM";
            areaSeries.YBindingPath = "Elevation";
            areaSeries.StrokeColor = Color.White;
            areaSeries.Color = Color.FromHex("ffc225");
            chart.PrimaryAxis.Title.Text = "KM";
            chart.PrimaryAxis.Title.TextColor = Color.WhiteSmoke;
            chart.PrimaryAxis.Title.FontSize = 12;
            chart.PrimaryAxis.Title.FontAttributes = FontAttributes.Bold;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("ffc225");
            chart.SecondaryAxis.Title.Text = "Elevation";
            chart.SecondaryAxis.Title.TextColor = Color.White;
            chart.SecondaryAxis.Title.FontSize = 12;
            chart.SecondaryAxis.Title.FontAttributes = FontAttributes.Bold;
            chart.SecondaryAxis.LabelStyle.TextColor = Color.FromHex("ffc225");
            chart.BackgroundColor = Color.FromHex("2f443e");
            chart.Series.Add(areaSeries);

            var zoomPan = new ChartZoomPanBehavior();
            // Only the X axis zooms and pans, so the handlers below check just the primary axis.
            zoomPan.ZoomMode = ZoomMode.X;
            
            chart.ChartBehaviors.Add(zoomPan);
            chart.VerticalOptions = LayoutOptions.FillAndExpand;
            chart.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.slayout.Children.Add(chart);


            



            BackgroundColor = Color.FromHex("2f443e");
            elevationSlider.BackgroundColor = Color.FromHex("2f443e");
            elevationSlider.Minimum = 0;
            // Maximum is set before Value, so 25 is not limited by the slider's default maximum.
            // Changing Value from 0 to 25 raises ValueChanged through the handler attached above:
            // rangeStart becomes 0, rangeEnd becomes 50, and SetRange(-25, 75) runs on each
            // appearance.
            elevationSlider.Maximum = 3300;
            elevationSlider.Value = 25;
            elevationSlider.HeightRequest = 75;
            elevationSlider.ThumbColor = Color.FromHex("ffc225");
            elevationSlider.Margin = new Thickness(15,0,15,0);
            this.slayout.Children.Add(elevationSlider);

            base.OnAppearing();


        }

        private void Chart_ZoomDelta(object sender, ChartZoomDeltaEventArgs e)
        {
            // Cancels any zoom step that would leave the primary axis factor above 0.016611.
            if(e.Axis == this.chart.PrimaryAxis && e.CurrentZoomFactor > 0.016611)
            {
                e.Cancel = true;
            }
            
        }

        private void Chart_ZoomEnd(object sender, ChartZoomEventArgs e)
        {
            // If a gesture still ends above the limit, the factor is forced back to 0.016611 and
            // the window is re-anchored at rangeStart, the slider's last position.
            if (e.Axis == this.chart.PrimaryAxis && e.CurrentZoomFactor > 0.016611)
            {
                this.chart.PrimaryAxis.ZoomFactor = 0.016611;
                SetChartPosition(rangeStart);
            }
                
        }

        private void Chart_ZoomStart(object sender, ChartZoomStartEventArgs e)
        {
        }

        private void SetChartPosition(double position)
        {
            // Example: rangeStart 1000 gives ZoomPosition 1000 × (1/3300), about 0.303.
            chart.PrimaryAxis.ZoomPosition = ZoomPoint * position;
        }

        private void Chart_Scroll(object sender, ChartScrollEventArgs e)
        {
            // This reverses SetChartPosition and adds 25: ZoomPosition 0.303 gives 1000 + 25 =
            // 1025, which is rangeMid for rangeStart 1000. Setting Value raises ValueChanged,
            // which moves the chart back to the same position.
            elevationSlider.Value = (e.ZoomPosition * 3300) + 25;
        }

        private void ElevationSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            rangeMid = e.NewValue;
            // Clamping keeps rangeStart at 0 or above. For example, a slider value of 10 gives
            // rangeMid 25, rangeStart 0 and rangeEnd 50.
            if (rangeMid < 25)
                rangeMid = 25;
            else if (rangeMid > 3300)
                rangeMid = 3300;
            
            
            rangeStart = rangeMid - 25;
            rangeEnd = rangeMid + 25;
            SetChartPosition(rangeStart);
            // The requested subset is 100 wide, padding the 50-wide visible window by 25 on each
            // side. For rangeMid 1025 it requests 975 to 1075.
            viewModel.SetRange(rangeStart - 25, rangeEnd + 25);
        }
    }
}
