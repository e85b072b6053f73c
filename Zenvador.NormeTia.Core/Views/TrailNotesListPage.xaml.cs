/*
 * Sets a view model as the binding context, then on every appearance broadcasts a "show" message
 * and calls the view model's OnShow.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Models;

namespace Zenvador.NormeTia.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrailNotesListPage : ContentPage
	{
		private TrailNotesListPageViewModel viewModel;

		public TrailNotesListPage()
		{
			// Assigned before InitializeComponent, so controls built from the XAML inherit this
			// context.
			this.BindingContext = viewModel = new TrailNotesListPageViewModel();

			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			MessagingCenter.Send<TrailNotesListPage, string>(this, "show", "");

			base.OnAppearing();

			viewModel.OnShow();           
		}

	}
}
