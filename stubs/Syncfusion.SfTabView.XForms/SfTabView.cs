// Stand-in for Syncfusion.SfTabView.XForms: SfTabView is a Xamarin.Forms layout whose children are its
// tab items, so their content joins the visual tree and takes the page's BindingContext; each SfTabItem
// is a ContentView holding its title styling (no tab strip is drawn).
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    [ContentProperty("Items")]
    public class SfTabView : Layout<View>
    {
        public SfTabView()
        {
            Items.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                foreach (var item in Items)
                    Children.Add(item);
            };
        }

        public TabItemCollection Items { get; } = new TabItemCollection();
        public int VisibleHeaderCount { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        // Every item fills the view.
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var item in Children)
                LayoutChildIntoBoundingRegion(item, new Rectangle(x, y, width, height));
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = new Size();
            foreach (var item in Children)
            {
                if (!item.IsVisible)
                    continue;
                var request = item.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                size = new Size(System.Math.Max(size.Width, request.Width), System.Math.Max(size.Height, request.Height));
            }
            return new SizeRequest(size);
        }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }
        public double TitleFontSize { get; set; }
        public Color SelectionColor { get; set; }
        public Color TitleFontColor { get; set; }
    }
}
