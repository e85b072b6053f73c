/*
 * Xamarin.Forms page that creates its own FeedbackPageViewModel as binding context and passes each
 * appearance on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Models;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        FeedbackPageViewModel viewModel;

        public FeedbackPage()
        {
            // The view model is set before the XAML loads, so bindings built by
            // InitializeComponent already find it.
            BindingContext = viewModel = new FeedbackPageViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Runs on every appearance, after the base handler.
            viewModel.OnAppearing();
        }

        private void Button_Unfocused(object sender, FocusEventArgs e)
        {

        }

        private void Button_Focused(object sender, FocusEventArgs e)
        {

        }
    }
}
