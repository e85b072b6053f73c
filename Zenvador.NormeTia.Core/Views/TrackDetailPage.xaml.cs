/*
 * Shows a track's details: the constructor builds a view model for the track id, and each
 * appearance loads that view model with the map, sizes the list, shows the first PDF item and
 * loads the track's comments. The PDF comes from bundled assets through a pdf.js viewer page on
 * Android, and from a path given by a file helper service on other platforms.
 */
using Autofac;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackDetailPage : ContentPage
    {
        public string _DocumentName = "";
        public int _trackId = 0;
        TrackDetailPageViewModel viewModel;


        public TrackDetailPage(int trackId)
        {
            _trackId = trackId;
            BindingContext = viewModel = new TrackDetailPageViewModel(_trackId);

            InitializeComponent();

            TabComments.IsVisible = (Device.RuntimePlatform == Device.Android);
        }


        protected override async void OnAppearing()
        {
            await viewModel.OnAppearing(map);


            // Each item gets 100 units (80 plus 20), so 3 items give a height of 300.
            MyListView.HeightRequest = (80 * viewModel.TrackItems.Count) + (20 * viewModel.TrackItems.Count);

            if (viewModel.PDFItems != null)
            {
                var PDFItem = viewModel.PDFItems.FirstOrDefault();

                if (PDFItem != null)
                {
                    // Turns these dotted prefixes into folders: "Library.a.pdf" becomes
                    // "Library/a.pdf". Replace changes every match in the name, not just the
                    // start.
                    _DocumentName = PDFItem.FileName.Replace("Library.", "Library/");
                    _DocumentName = _DocumentName.Replace("SubNotes.", "SubNotes/");

                    var document = string.Empty;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        document = "android_asset/Files/" + _DocumentName + "";
                    }
                    else
                    {
                        IFileHelperService fileHelperService = Services.IoC.Container.Resolve<IFileHelperService>();
                        // The file helper is given the name without ".pdf", so "Library/a.pdf"
                        // becomes "Library/a".
                        _DocumentName = _DocumentName.Replace(".pdf", "");
                        document = fileHelperService.GetLocalResourceFilePath(_DocumentName);
                    }


                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The pdf.js viewer loads the asset named in its file query parameter.
                        PdfView.Source = new UrlWebViewSource { Url = ("file:///android_asset/pdfjs/web/viewer.html?file=file:///" + document) };
                    }
                    else
                    {
                        PdfView.Source = document;
                    }
                }
            }


            // The id and type are set before the control's OnAppearing runs.
            commentControl.EntityId = _trackId;
            commentControl.EntityType = Constants.EntityType.Track;
            await commentControl.OnAppearing();


            map.IsVisible = true;
            base.OnAppearing();
        }

    }
}
