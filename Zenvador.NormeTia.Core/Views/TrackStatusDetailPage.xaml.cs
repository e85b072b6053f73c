/*
 * Xamarin.Forms page for one track, whose view model is built from the track id and is asked to
 * load each time the page appears.
 */
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackStatusDetailPage : ContentPage
    {
        TrackStatusDetailPageViewModel viewModel;
        public TrackStatusDetailPage (int trackId)
		{
			// The binding context is set before InitializeComponent, so the XAML bindings resolve
			// against this view model as soon as they are created.
			BindingContext = viewModel = new TrackStatusDetailPageViewModel(trackId);
			InitializeComponent ();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await viewModel.OnAppearing();
        }
    }
}
