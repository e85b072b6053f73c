/*
 * Holds shadow settings as bindable properties on a BoxView, so they can be set in XAML, styles or
 * bindings. The class draws nothing itself; it only stores the values. The defaults are
 * Color.Default for the colour and zero for opacity, radius and both offsets.
 */
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.CustomRenderer
{
    /// <summary>
    /// The iOS background of the survey page's bottom sheet; its renderer draws a layer shadow
    /// from these values.
    /// </summary>
    public class CustomBoxView : BoxView
    {
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(CustomBoxView), Color.Default);

        /// <summary>
        /// Opacity and radius are stored exactly as given, and no range is enforced here.
        /// </summary>
        public static readonly BindableProperty ShadowOpacityProperty = BindableProperty.Create(nameof(ShadowOpacity), typeof(float), typeof(CustomBoxView), 0f);

        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(float), typeof(CustomBoxView), 0f);

        /// <summary>
        /// The offsets are ints, unlike the float opacity and radius, so a fractional offset cannot
        /// be set.
        /// </summary>
        public static readonly BindableProperty OffsetXProperty = BindableProperty.Create(nameof(OffsetX), typeof(int), typeof(CustomBoxView), 0);

        public static readonly BindableProperty OffsetYProperty = BindableProperty.Create(nameof(OffsetY), typeof(int), typeof(CustomBoxView), 0);

        /// <summary>
        /// Each property only reads and writes its BindableProperty. Values set in code and values
        /// from bindings or styles therefore share one store.
        /// </summary>
        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        public float ShadowOpacity
        {
            get => (float)GetValue(ShadowOpacityProperty);
            set => SetValue(ShadowOpacityProperty, value);
        }

        public float ShadowRadius
        {
            get => (float)GetValue(ShadowRadiusProperty);
            set => SetValue(ShadowRadiusProperty, value);
        }

        public int OffsetX
        {
            get => (int)GetValue(OffsetXProperty);
            set => SetValue(OffsetXProperty, value);
        }

        public int OffsetY
        {
            get => (int)GetValue(OffsetYProperty);
            set => SetValue(OffsetYProperty, value);
        }
    }
}
