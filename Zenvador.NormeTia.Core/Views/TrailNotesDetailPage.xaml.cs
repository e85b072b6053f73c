using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailNotesDetailPage : ContentPage
    {
        public string _DocumentName = "";

        public TrailNotesDetailPage(string documentName)
        {
            InitializeComponent();

            // Asset file names use dots where the folder path has slashes; only the Library and
            // SubNotes prefixes are turned back into folders, as on the track detail page.
            _DocumentName = documentName.Replace("Library.", "Library/");
            _DocumentName = _DocumentName.Replace("SubNotes.", "SubNotes/");

            // Android opens the asset through the bundled pdf.js viewer, passing the file path in
            // the query string.
            PdfView.Source = new UrlWebViewSource { Url = "file:///android_asset/pdfjs/web/viewer.html?file=file:///android_asset/Files/" + _DocumentName };
        }
    }
}
