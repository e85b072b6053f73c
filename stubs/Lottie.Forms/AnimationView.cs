// Stand-in for Lottie.Forms: AnimationView is a Xamarin.Forms view holding the animation it shows and
// whether it plays (nothing is drawn).
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public string Animation { get; set; }
        public bool AutoPlay { get; set; }
        public bool Loop { get; set; }
        public bool IsPlaying { get; set; }

        public void Play()
        {
            IsPlaying = true;
        }
    }
}
