// Stand-in for Udara.Plugin.XFColorPickerControl: a ColorPicker view holding its spectrum and pointer ring;
// moving the ring (setting its position) picks the colour under it and raises PickedColorChanged.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Udara.Plugin.XFColorPickerControl
{
    public enum ColorFlowDirection { Horizontal }

    public enum ColorSpectrumStyle { TintToHueToShadeStyle }

    public class ColorPicker : ContentView
    {
        double x, y;

        public event EventHandler<Color> PickedColorChanged;

        public ColorFlowDirection ColorFlowDirection { get; set; }
        public ColorSpectrumStyle ColorSpectrumStyle { get; set; }
        public IEnumerable BaseColorList { get; set; }
        public double PointerRingBorderUnits { get; set; }
        public double PointerRingDiameterUnits { get; set; }

        public double PointerRingPositionXUnits
        {
            get => x;
            set { x = value; PickColor(); }
        }

        public double PointerRingPositionYUnits
        {
            get => y;
            set { y = value; PickColor(); }
        }

        // Horizontally the base colours blend left to right; vertically the top half runs from white
        // to that colour and the bottom half from it to black.
        void PickColor()
        {
            if (BaseColorList == null)
                return;
            var colors = BaseColorList.Cast<object>().Select(c => Color.FromHex(c.ToString())).ToList();
            var at = Math.Clamp(x, 0, 1) * (colors.Count - 1);
            var i = Math.Min((int)at, colors.Count - 2);
            var hue = Mix(colors[i], colors[i + 1], at - i);
            var v = Math.Clamp(y, 0, 1);
            PickedColorChanged?.Invoke(this, v < 0.5 ? Mix(Color.White, hue, v * 2) : Mix(hue, Color.Black, v * 2 - 1));
        }

        static Color Mix(Color a, Color b, double t) =>
            new Color(a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t);
    }
}
