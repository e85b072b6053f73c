/*
 * Page that creates its own track list view model as binding context and hands each appearance to
 * that view model's asynchronous OnAppearing.
 */
#pragma warning disable CC0007 // Line has trailing whitespace
using Zenvador.NormeTia.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackList : ContentPage
    {
        private TrackListViewModel viewModel = null;

        public TrackList()
        {
            this.BindingContext = viewModel = new TrackListViewModel();
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Awaited inside async void, so the framework does not wait for this call to finish.
            await viewModel.OnAppearing();            
        }
    }
}
