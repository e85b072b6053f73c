using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.CustomControles
{
    /// <summary>
    /// A WebView for PDF documents; the platform renderer lets the page read local files (the
    /// Android assets that the pdf.js viewer opens).
    /// </summary>
    public class PdfWebView : WebView
    {
    }
}
