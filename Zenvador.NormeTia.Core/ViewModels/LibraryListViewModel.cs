/*
 * Holds a fixed list of five library documents and videos, built in the constructor without
 * reading any database. Each item's tap command does one of two things, depending on DocumentType.
 * It either sends its Path to a messaging subscriber for an in-app page, or opens Path as an
 * external address.
 */
namespace Zenvador.NormeTia.Core.ViewModels
{
    using Zenvador.NormeTia.Core.Models;
    using Zenvador.NormeTia.Core.Services;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class LibraryListViewModel : ViewModelBaseModel
    {
        private List<LibraryListItem> _Items;
        public List<LibraryListItem> Items
        {
            get => _Items;

            set => SetProperty(ref _Items, value);
        }

        public LibraryListViewModel()
        {
            Items = new List<LibraryListItem>();

            // Order, not PkId, gives the display sequence. The PkId values do not follow list
            // order, for example the first entry has PkId 5 and Order 1. These items are added to
            // the list after it has already been assigned to Items.
            Items.Add(new LibraryListItem()
            {
                PkId = 5,
                Order = 1,
                DocumentType = "Type: PDF",
                DocumentName = "Sam's Seasonal Weather Map",
                DocumentDescription = "General seasonal weather outlook for the TA. Always check the weather and be preparied for bad weather.",
                Path = "Library/SamSeasonsWeatherMap.pdf"
            });
            
            Items.Add(new LibraryListItem()
            {
                PkId = 1,
                Order = 2,
                DocumentType = "Type: PDF",
                DocumentName = "TA Etiquette",
                DocumentDescription = "General guidelines to hike the TA responsibly.",
                Path = "Library/TA-etiquette-and-camping.pdf"
            });
            
            Items.Add(new LibraryListItem()
            {
                PkId = 2,
                Order = 3,
                DocumentType = "Type: PDF",
                DocumentName = "River Safety Notes",
                DocumentDescription = "General guidelines to safely navigate New Zealand rivers",
                Path = "Library/River-safety-notes.pdf"
            });

            Items.Add(new LibraryListItem()
            {
                PkId = 3,
                Order = 4,
                DocumentType = "Type: YouTube",
                DocumentName = "Be River Safe Video ",
                DocumentDescription = "Water Safety New Zealand's video demonstrating successful river crossing skills",
                Path = "https://www.youtube.com/watch?v=LOQu48fkJ8M"
            });

            Items.Add(new LibraryListItem()
            {
                PkId = 4,
                Order = 5,
                DocumentType = "Type: YouTube",
                DocumentName = "Kauri Dieback Cleaning Stations ",
                DocumentDescription = "It's really important that we do our bit to reduce the risk of spreading Kauri Die Back... please take some time to watch this important video clip",
                Path = "https://www.youtube.com/watch?v=B4eJQP1RFX0"
            });
        }

        public void OnAppearing()
        {
            // Assigns the list to itself, so the entries built in the constructor are not rebuilt
            // or reloaded.
            Items = Items;
        }
    }

    /// <summary>
    /// One library entry. Its tap command depends only on DocumentType and Path.
    /// </summary>
    public class LibraryListItem
    {
        private ICommand tapCommand;

        public LibraryListItem()
        {
            tapCommand = new Command(OnTapped);
        }

        public ICommand TapCommand
        {
            get { return tapCommand; }
        }

        /// <summary>
        /// The tap does something only when the command parameter is an int. The value itself is
        /// not used beyond that check.
        /// </summary>
        void OnTapped(object s)
        {
            if (s is int id)
            {
                // Only the exact text "Type: PDF" takes the in-app route. Any other type opens
                // Path as a Uri, so for those entries Path must be an absolute address or the Uri
                // constructor throws.
                if (DocumentType != "Type: PDF")
                {
                    Device.OpenUri(new Uri(Path));
                }
                else
                {
                    //Go to web view
                    MessagingCenter.Send(this,
                        "page",
                        Path);
                }
            }
        }

        public int PkId { get; set; }
        public string DocumentName { get; set; }
        public string DocumentDescription { get; set; }
        public string DocumentType { get; set; }
        public string Path { get; set; }
        public int Order { get; set; }
    }
}
