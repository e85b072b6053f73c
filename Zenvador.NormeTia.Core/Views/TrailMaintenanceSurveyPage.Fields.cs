/*
 * Holds the page's named controls as fields, with the map typed through the MapHostView alias.
 * Each field stays null until the layout code assigns it, so none may be read before
 * InitializeComponent has run.
 */
using Xamarin.Forms;
using MapHostView = NormeTia.Core.Skia.Presentation.Views.MapHost.MapHost;

namespace Zenvador.NormeTia.Core.Views
{
    public partial class TrailMaintenanceSurveyPage : ContentPage
    {
        // The named controls that InitializeComponent (TrailMaintenanceSurveyPage.Layout.cs) builds in code.
        private MapHostView map;
        private Image ShowLocationButton;
        private FontImageSource ShowLocationButtonFIS;
        private Image ShowKmButton;
        private FontImageSource ShowKmButtonFIS;
        private Image ShowElevationButton;
        private FontImageSource ShowElevationButtonFIS;
        private Image ShowMapLegendButton;
        private FontImageSource ShowMapLegendButtonFIS;
        private Grid topSheet;
        private Grid bottomSheet;
        private StackLayout bottomsheetStack;
        private Grid FavoritesGrid;
    }
}
