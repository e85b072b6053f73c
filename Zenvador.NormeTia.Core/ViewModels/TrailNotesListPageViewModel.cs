/*
 * Supplies a fixed set of regional trail-note PDFs split into two island lists. Each note
 * broadcasts its file name on the "page" message when tapped. A note ignores further taps while
 * isLoading is set. OnShow clears that flag on every note so they can be opened again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Zenvador.NormeTia.Core.Models;
using Xamarin.Forms;
using Zenvador.NormeTia.Core.Services;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrailNotesListPageViewModel
    {

        /// <summary>
        /// A deferred Where over one list built in the constructor, so every enumeration yields the
        /// same TrailNoteItem objects. That is what lets OnShow reset the flags on the items the
        /// view shows.
        /// </summary>
        public IEnumerable<TrailNoteItem> Notes_NI { get; set; }

        public IEnumerable<TrailNoteItem> Notes_SI { get; set; }

        public TrailNotesListPageViewModel()
        {
            // Each GetTrailNotes call builds a separate list, so the two properties draw from
            // different object sets.
            Notes_NI = GetTrailNotes().Where(n => n.Island == 0);
            Notes_SI = GetTrailNotes().Where(n => n.Island == 1);

        }

        /// <summary>
        /// Returns the notes for both islands; Island 0 goes to Notes_NI and 1 to
        /// Notes_SI, any other value to neither.
        /// </summary>
        public List<TrailNoteItem> GetTrailNotes()
        {
            // New items are built on every call, so changes to items returned here never reach
            // Notes_NI or Notes_SI.
            return new List<TrailNoteItem>
            {
                new TrailNoteItem{ Name="Northland",SubDescription="", FileName="Northland-trail-notes.pdf",Island=0 },
                new TrailNoteItem{ Name="Auckland",SubDescription="", FileName="Auckland-trail-notes.pdf",Island=0 },
                new TrailNoteItem{ Name="Waikato",SubDescription="", FileName="Waikato-trail-notes.pdf",Island=0 },
                new TrailNoteItem{ Name="Manawatu Whanganui",SubDescription="", FileName="Manawatu-Whanganui-trail-notes.pdf",Island=0 },
                new TrailNoteItem{ Name="Wellington",SubDescription="", FileName="Wellington-trail-notes.pdf" ,Island=0 },
                new TrailNoteItem{ Name="Marlborough",SubDescription="", FileName="Marlborough-trail-notes.pdf" ,Island=1 },
                new TrailNoteItem{ Name="Tasman",SubDescription="", FileName="Tasman-trail-notes.pdf",Island=1 },
                new TrailNoteItem{ Name="Canterbury",SubDescription="", FileName="Canterbury-trail-notes.pdf" ,Island=1 },
                new TrailNoteItem{ Name="Otago",SubDescription="", FileName="Otago-trail-notes.pdf" ,Island=1 },
                new TrailNoteItem{ Name="Southland",SubDescription="", FileName="Southland-trail-notes.pdf" ,Island=1 }
           };
        }


        public void OnShow()
        {
            foreach (var item in Notes_NI)
            {
                item.isLoading = false;
            }
            foreach (var item in Notes_SI)
            {
                item.isLoading = false;
            }
        }
    }

    public class TrailNoteItem
    {
        ICommand tapCommand;
        public ICommand TapCommand { get { return tapCommand; } }

        public String Name { get; set; }
        public String SubDescription { get; set; }
        public int Island { get; set; }
        public String FileName { get; set; }

        /// <summary>
        /// Set on the first tap and cleared only by OnShow. It is a public field rather than a
        /// property, so bindings get no change notification from it.
        /// </summary>
        public bool isLoading = false;

        public TrailNoteItem()
        {
            this.tapCommand = new Command(this.OnTapped);
        }

        void OnTapped(object s)
        {
            if (!isLoading)
            {
                isLoading = true;
                // The flag is set before sending, so a second tap while the message is handled is
                // ignored.
                MessagingCenter.Send(this, "page", this.FileName);
            }
        }

    }
}
