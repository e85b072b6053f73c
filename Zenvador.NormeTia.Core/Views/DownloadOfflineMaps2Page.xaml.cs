/*
 * Xamarin.Forms page that builds its view model, binds it before loading the XAML, and hands each
 * appearance to the view model's asynchronous loading.
 */
using System;
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Zenvador.NormeTia.Core.ViewModels.DownloadOfflineMaps2PageViewModel;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadOfflineMaps2Page : ContentPage
    {
        DownloadOfflineMaps2PageViewModel viewModel;
        public DownloadOfflineMaps2Page()
        {
            // The context is set before InitializeComponent, so the XAML bindings resolve against
            // this view model as they are created.
            BindingContext = viewModel = new DownloadOfflineMaps2PageViewModel();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Base behaviour runs first, and the view model's work is awaited without blocking the
            // UI thread.
            await viewModel.OnAppearing();
        }
    }
}
