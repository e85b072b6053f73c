/*
 * Row model for a track list that carries a kilometre range and a tap command broadcasting the
 * tapped id on the "page" message.
 */
using Zenvador.NormeTia.Core.Helpers;
using System;
using System.Windows.Input;
using Zenvador.NormeTia.Core.Views;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using SQLite;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrackListItem
    {
        public int PkId { get; set; }
        public string TrackName { get; set; }
        public string TrackDescription { get; set; }
        public decimal FromKm { get; set; }
        public decimal ToKm { get; set; }
        public decimal TotalKm { get; set; }
        public int Order { get; set; }

        [Ignore]
        public String KmText { get { return $"{this.FromKm} to {this.ToKm}Km   -   {this.TotalKm} Total Km "; } }
        public bool HazardZone { get; set; } = false;


        ICommand tapCommand;
        public ICommand TapCommand { get { return tapCommand; } }


        public TrackListItem()
        {
            this.tapCommand = new Xamarin.Forms.Command(this.OnTapped);
        }

        void OnTapped(object s)
        {
            // Only an Int32 command parameter is sent; any other type, including the string "5",
            // is dropped silently.
            if (s is Int32)
                MessagingCenter.Send(this, "page", s.ToString());
        }

    }
}
