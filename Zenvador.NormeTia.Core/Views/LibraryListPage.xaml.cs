/*
 * Code-behind for a page that creates its own LibraryListViewModel and makes it the binding
 * context. Each time the page appears, it forwards that event to the view model.
 */
using Zenvador.NormeTia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryListPage : ContentPage
    {
        LibraryListViewModel viewModel;

        public LibraryListPage()
        {
            // The view model is assigned before InitializeComponent, so XAML bindings find it as
            // soon as they are created.
            BindingContext = viewModel = new LibraryListViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();
        }

    }
}
