/*
 * Code-behind for a compiled XAML page that uses a new view model as its binding context and
 * starts it whenever the page appears.
 */
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        WelcomePageViewModel viewModel;

        public WelcomePage()
        {
            BindingContext = viewModel = new WelcomePageViewModel();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await viewModel.Start();
        }
    }
}
