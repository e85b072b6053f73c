using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.CustomRenderer
{
    /// <summary>
    /// The Android background of the survey page's bottom sheet; its renderer draws the shadow.
    /// </summary>
    public class CustomFrame : Frame
    {
    }
}
