/*
 * Shows a hut's details. Each time the page appears, the view model loads first, then the comment
 * control is pointed at the loaded hut and loads its own data.
 */
using System;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HutDetailPage : ContentPage
    {
        private HutDetailPageViewModel viewModel;

        public HutDetailPage (int assetId)
        {
            BindingContext = viewModel = new HutDetailPageViewModel(assetId);
            InitializeComponent();

            // The comments tab is shown only when running on Android.
            TabComments.IsVisible = Device.RuntimePlatform == "Android";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await viewModel.OnAppearing();

            // Reads viewModel.Item, so this must run after the awaited view model load above.
            commentControl.EntityId = viewModel.Item.PkId;
            commentControl.EntityType = Constants.EntityType.Hut;

            await commentControl.OnAppearing();
        }
    }
}
