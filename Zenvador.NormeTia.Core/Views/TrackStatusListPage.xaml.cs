/*
 * Code-behind for a Xamarin.Forms page that makes its own view model its binding context and hands
 * each page appearance on to that view model's asynchronous OnAppearing.
 */
using Zenvador.NormeTia.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackStatusListPage: ContentPage
    {
        private TrackStatusListPageViewModel viewModel;

        public TrackStatusListPage()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // as soon as they are created.
            BindingContext = viewModel = new TrackStatusListPageViewModel();

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.OnAppearing();
        }
    }
}
