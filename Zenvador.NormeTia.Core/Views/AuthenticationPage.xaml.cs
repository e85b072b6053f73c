/*
 * Sets the view model as binding context before InitializeComponent builds the XAML, so the
 * controls bind to it from the start. Each appearance of the page is handed on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.ViewModels;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationPage : ContentPage
    {
        AuthenticationPageViewModel viewModel;

        public AuthenticationPage()
        {
            BindingContext = viewModel = new AuthenticationPageViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A walker already signed in is sent back to the map.
            viewModel.OnAppearing();
        }
    }
}
