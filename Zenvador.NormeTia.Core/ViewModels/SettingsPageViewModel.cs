/*
 * Backs a settings page. OnAppearing fills the lists offered by the pickers and copies each stored
 * setting from an AppSettingsStore into a bindable property, and Save copies the properties back
 * into that same store. The settings are the marker toggles, the map type, the path width and the
 * path colour. Map type and path width are held as picker indexes, and path width is shifted by
 * one between the store and the view model. The path colour is kept as a hex string, and the
 * preview colour is derived from it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenvador.NormeTia.Core.Helpers;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class SettingsPageViewModel : ViewModelBaseModel
    {
        bool _showKmMarker;
        bool _ShowHolidayParkMarker;
        bool _ShowCampsiteMarker;
        bool _ShowWaterMarker;
        bool _ShowHutMarker;
        bool _Show10KmMarker;

        string _PathColorHex;
        Color _PathBoxColor;
        int _PathSize;
        int _MapType;
        string _PathColorPickerPosition;
        bool _PathColorPickerOverride;
        List<string> _PathColors;
        List<string> _MapTypes;
        List<string> _PathSizes;

        public int MapType
        {
            get => _MapType;
            set => SetProperty(ref _MapType, value);
        }

        public int PathSize
        {
            get => _PathSize;
            set => SetProperty(ref _PathSize, value);
        }

        public string PathColorHex
        {
            get => _PathColorHex;
            // Setting the hex string also pushes the matching Color into PathBoxColor, so a swatch
            // bound to it follows the text.
            set
            {
                SetProperty(ref _PathColorHex, value);
                PathBoxColor = Color.FromHex(_PathColorHex);
            }
        }

        public Color PathBoxColor
        {
            // The getter reads PathColorHex rather than _PathBoxColor, so the swatch always
            // matches the hex string. A null or empty hex falls back to 0000ff, which is blue,
            // while "ff0000" gives red.
            get => Color.FromHex(string.IsNullOrEmpty(PathColorHex) ? "0000ff" : PathColorHex);
            set => SetProperty(ref _PathBoxColor, value);
        }

        public bool ShowKmMarker
        {
            get => _showKmMarker;
            set => SetProperty(ref _showKmMarker, value);
        }

        public bool ShowHutMarker
        {
            get => _ShowHutMarker;
            set => SetProperty(ref _ShowHutMarker, value);
        }

        public bool ShowWaterMarker
        {
            get => _ShowWaterMarker;
            set => SetProperty(ref _ShowWaterMarker, value);
        }

        public bool ShowCampsiteMarker
        {
            get => _ShowCampsiteMarker;
            set => SetProperty(ref _ShowCampsiteMarker, value);
        }

        public bool ShowHolidayParkMarker
        {
            get => _ShowHolidayParkMarker;
            set => SetProperty(ref _ShowHolidayParkMarker, value);
        }

        public List<string> PathSizes
        {
            get => _PathSizes;
            set => SetProperty(ref _PathSizes, value);
        }

        public List<string> MapTypes
        {
            get => _MapTypes;
            set => SetProperty(ref _MapTypes, value);
        }

        public List<string> PathColors
        {
            get => _PathColors;
            set => SetProperty(ref _PathColors, value);
        }

        public string PathColorPickerPosition
        {
            get => _PathColorPickerPosition;
            set => SetProperty(ref _PathColorPickerPosition, value);
        }

        public bool PathColorOverride
        {
            get => _PathColorPickerOverride;
            set => SetProperty(ref _PathColorPickerOverride, value);
        }

        /// <summary>
        /// OnAppearing reads from this one store instance and Save writes back to it.
        /// </summary>
        AppSettingsStore appSettings = new AppSettingsStore();


        public SettingsPageViewModel()
        {
        }

        public void OnAppearing()
        {
            // The local lists shadow the properties of the same names, so the assignments below
            // need "this." to reach the properties. Each appearance builds fresh lists and assigns
            // them.
            var PathSizes = new List<string>();
            PathSizes.Add("1");
            PathSizes.Add("2");
            PathSizes.Add("3");
            PathSizes.Add("4");
            PathSizes.Add("5");
            PathSizes.Add("6");
            PathSizes.Add("7");
            PathSizes.Add("8");
            PathSizes.Add("9");
            PathSizes.Add("10");
            PathSizes.Add("11");
            PathSizes.Add("12");
            PathSizes.Add("13");
            PathSizes.Add("14");
            PathSizes.Add("15");
            this.PathSizes = PathSizes;

            var PathColors = new List<string>();
            PathColors.Add("Default");
            PathColors.Add("Black");
            PathColors.Add("Blue");
            PathColors.Add("Green");
            PathColors.Add("Orange");
            PathColors.Add("Purple");
            PathColors.Add("Red");
            PathColors.Add("Yellow");
            this.PathColors = PathColors;

            var MapTypes = new List<string>();
            // MapType is a position in this list, so 0 selects "NZ Topo" and 5 selects "NZ Aerial
            // (online only)". Reordering or inserting entries changes which map a saved value
            // selects.
            MapTypes.Add("NZ Topo");
            MapTypes.Add("Google Maps (online only)");
            MapTypes.Add("Google Terrain (online only)");
            MapTypes.Add("Google Satellite (online only)");
            MapTypes.Add("NZ Topo (online only)");
            MapTypes.Add("NZ Aerial (online only)");
            this.MapTypes = MapTypes;

            // The stored values are loaded only after the option lists are assigned, so the index
            // properties below refer to lists that are already in place.
            ShowKmMarker = appSettings.ShowKmMarker;
            ShowHutMarker = appSettings.ShowHutMarker;
            ShowWaterMarker = appSettings.ShowWaterMarker;
            ShowCampsiteMarker = appSettings.ShowCampsiteMarker;
            ShowHolidayParkMarker = appSettings.ShowHolidayParkMarker;
            // PathSize is the picker's index, so entry "1" stands for width 1.
            PathSize = appSettings.PathSize - 1;
            MapType = appSettings.MapType;
            PathColorHex = appSettings.PathColorHex;
            PathBoxColor = Color.FromHex(PathColorHex);
            PathColorPickerPosition = appSettings.PathColorPosition;
            PathColorOverride = appSettings.PathColorOverride;
        }

        /// <summary>
        /// Picker edits change only this view model's properties until Save copies them into the
        /// store.
        /// </summary>
        internal void Save()
        {
            appSettings.ShowKmMarker = ShowKmMarker;
            appSettings.ShowHutMarker = ShowHutMarker;
            appSettings.ShowWaterMarker = ShowWaterMarker;
            appSettings.ShowCampsiteMarker = ShowCampsiteMarker;
            appSettings.ShowHolidayParkMarker = ShowHolidayParkMarker;
            // This reverses the shift made in OnAppearing. Picker index 4, the entry "5", is
            // stored as width 5, and reading it back gives index 4 again.
            appSettings.PathSize = PathSize + 1;
            appSettings.MapType = MapType;
            appSettings.PathColorHex = PathColorHex;
            appSettings.PathColorPosition = PathColorPickerPosition;
            appSettings.PathColorOverride = PathColorOverride;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name. When nothing has subscribed, the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
