using Zenvador.NormeTia.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        SettingsPageViewModel viewModel;
        public SettingsPage()
        {
            BindingContext = viewModel = new SettingsPageViewModel();
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            // Settings are saved before the "show" message goes out, so its receivers read the new
            // values.
            viewModel.Save();
            base.OnDisappearing();
            MessagingCenter.Send(this, "show", "");
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();

            // The stored position must read "X:Y"; this one stored value has no colon and would
            // make the [1] index below throw, so it is reset to the origin.
            if (viewModel.PathColorPickerPosition == "0,46")
            {
                viewModel.PathColorPickerPosition = "0:0";
            }
            // Parsed with the current culture, matching the ToString calls in
            // ColorPicker_PickedColorChanged, so the round trip holds only while the culture stays
            // the same. Split before moving the ring: each move stores the ring's new position.
            var position = viewModel.PathColorPickerPosition.Split(':');
            ColorPicker.PointerRingPositionXUnits = double.Parse(position[0]);
            ColorPicker.PointerRingPositionYUnits = double.Parse(position[1]);
        }

        private void ColorPicker_PickedColorChanged(object sender, Color colorPicked)
        {
            viewModel.PathColorHex = colorPicked.ToHex();
            viewModel.PathColorPickerPosition = ColorPicker.PointerRingPositionXUnits.ToString() + ":" + ColorPicker.PointerRingPositionYUnits.ToString();
        }
    }
}
