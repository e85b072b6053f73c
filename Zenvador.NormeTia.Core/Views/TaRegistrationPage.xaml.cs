/*
 * Xamarin.Forms page that creates its own view model, binds it, and passes each appearance of the
 * page on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zenvador.NormeTia.Core.ViewModels;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaRegistrationPage : ContentPage
    {
        TaRegistrationPageViewModel viewModel;

        public TaRegistrationPage()
        {
			// The view model is bound before the XAML loads, so bindings find it straight away.
			BindingContext = viewModel = new TaRegistrationPageViewModel();

            InitializeComponent();            
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

            // Runs each time the page appears, not just once.
            viewModel.OnAppearing();
		}
    }
}
