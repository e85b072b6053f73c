/*
 * Row model for the trail status list. It carries the status fields copied from
 * LocalEnhancedTrackStatusEntity and a tap command that sends the tapped id on the "page" message,
 * the same pattern TrackListItem uses.
 */
using System;
using System.Windows.Input;
using SQLite;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrailStatusItem
    {
        public int PkId { get; set; }

        public string TrackName { get; set; }
        public string TrackDescription { get; set; }

  
        public DateTime FromDate { get; set; }
        public string FromText { get; set; }
        public DateTime ToDate { get; set; }
        public string ToText { get; set; }
        [Ignore]
        public String TimeFrameText { get { return $"{this.FromText} until {ToText}"; } }

        public string Details { get; set; }

        public string Alternative { get; set; }
        public bool Deleted { get; set; }

        public string EncodedPath { get; set; }
        public int Order { get; set; }

        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; } 

        ICommand tapCommand;
        public ICommand TapCommand { get { return tapCommand; } }


        public TrailStatusItem()
        {
            this.tapCommand = new Command(this.OnTapped);
        }

        void OnTapped(object s)
        {
            // Parameters that are not Int32 are dropped without any message.
            if (s is Int32)
                MessagingCenter.Send(this, "page", s.ToString());
        }

    }
}
