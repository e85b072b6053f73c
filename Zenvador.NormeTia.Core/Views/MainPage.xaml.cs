/*
 * Creates its own view model as binding context and shows the login bar and its line only when the
 * model's ShowLogin is true and the app runs on Android, rechecking this on appearing or on
 * request.
 */
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.Views {
    public partial class MainPage : ContentPage {

        MainViewModel model;

        public MainPage() {
            InitializeComponent();
            BindingContext = model = new MainViewModel();
        }

        protected override void OnAppearing() {
            LoginBar.IsVisible = model.ShowLogin && Device.RuntimePlatform == Device.Android;
            LoginLine.IsVisible = model.ShowLogin && Device.RuntimePlatform == Device.Android;
        }

        /// <summary>
        /// Repeats the OnAppearing check so callers can refresh both elements after ShowLogin
        /// changes while the page is already visible.
        /// </summary>
        public void UpdateLoginStatus() {
            LoginBar.IsVisible = model.ShowLogin && Device.RuntimePlatform == Device.Android;
            LoginLine.IsVisible = model.ShowLogin && Device.RuntimePlatform == Device.Android;
        }

    }
}
