/*
 * Builds a page that creates its own view model as binding context and passes appearing and
 * disappearing events to it.
 */
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapTypePage : ContentPage
    {
        private MapTypePageViewModel viewModel;

        public MapTypePage()
        {
            // Setting the context before InitializeComponent gives bindings a source as soon as
            // the XAML creates them.
            BindingContext = viewModel = new MapTypePageViewModel();
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            // The same instance is kept, so it gets OnAppearing again if the page reappears.
            viewModel.Destroy();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();
        }
    }
}
