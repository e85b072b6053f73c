// Stand-in for Syncfusion.SfChart.XForms: SfChart is a Xamarin.Forms view holding its axes, series and
// behaviours (nothing is drawn); series are bindable and take the chart's BindingContext, so their
// ItemsSource bindings flow. Zoom and scroll events belong to touch gestures and are not raised here.
using System;
using System.Collections.ObjectModel;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    [ContentProperty("Series")]
    public class SfChart : View
    {
        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (ChartSeries series in Series)
                    SetInheritedBindingContext(series, BindingContext);
            };
        }

        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();

        public event EventHandler<ChartZoomStartEventArgs> ZoomStart;
        public event EventHandler<ChartZoomEventArgs> ZoomEnd;
        public event EventHandler<ChartScrollEventArgs> Scroll;
        public event EventHandler<ChartZoomDeltaEventArgs> ZoomDelta;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (ChartSeries series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }
    }

    public abstract class ChartAxis
    {
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
        public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
        // The visible share of the range and where it starts, both as fractions of the range.
        public double ZoomFactor { get; set; } = 1;
        /// <summary>
        /// Setting ZoomFactor or ZoomPosition here only stores the number, while in SfChart setting
        /// them changes the part of the axis range that is shown, and the chart also updates both
        /// as the user zooms and scrolls.
        /// </summary>
        public double ZoomPosition { get; set; }
        public bool ShowTrackballInfo { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis
    {
    }

    public class NumericalAxis : RangeAxisBase
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? Interval { get; set; }
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));
        public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries));
        public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);

        // The items to plot and the names of their properties that give x and y.
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
        public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class AreaSeries : ChartSeries
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(AreaSeries), Color.Default);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
    }

    public class SplineAreaSeries : ChartSeries
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SplineAreaSeries), Color.Default);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
    }

    public abstract class ChartBehavior
    {
    }

    /// <summary>
    /// Only X exists in this stub; Syncfusion's ZoomMode also has Y and XY.
    /// </summary>
    public enum ZoomMode { X }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
    }

    public class ChartZoomStartEventArgs : EventArgs
    {
    }

    public class ChartZoomEventArgs : EventArgs
    {
        public ChartAxis Axis { get; internal set; }
        public double CurrentZoomFactor { get; internal set; }
    }

    public class ChartZoomDeltaEventArgs : EventArgs
    {
        public ChartAxis Axis { get; internal set; }
        public double CurrentZoomFactor { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class ChartScrollEventArgs : EventArgs
    {
        public double ZoomPosition { get; internal set; }
    }
}
