/*
 * Shows a campsite's details: the constructor binds a view model for the asset id, and each
 * appearance awaits that view model's load before pointing the comment control at the loaded item
 * and loading its comments.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.ViewModels;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CampsiteDetailPage : ContentPage
    {
        CampsiteDetailPageViewModel viewModel;
        
        public CampsiteDetailPage(int assetId)
        {
            // Set before InitializeComponent so XAML bindings find their context.
            BindingContext = viewModel =new CampsiteDetailPageViewModel(assetId);
            InitializeComponent();

            // Comments tab shows only on Android.
            TabComments.IsVisible = Device.RuntimePlatform == "Android";
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.OnAppearing();

            // Item is read only after the view model's load completes.
            commentControl.EntityId = viewModel.Item.PkId;
            commentControl.EntityType = Constants.EntityType.Campsite;
            await commentControl.OnAppearing();
        }
    }
}
