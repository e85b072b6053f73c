/*
 * Loads one track-status record by id when the page appears, strips HTML markup from its text
 * fields, then publishes it through Item. Item starts as an empty entity so bindings have a
 * non-null source until OnAppearing replaces it.
 */
using Zenvador.NormeTia.Core.Helpers;
using System;
using System.Threading.Tasks;
using Zenvador.NormeTia.Core.Views;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using System.Text.RegularExpressions;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrackStatusDetailPageViewModel : ViewModelBaseModel
    {
        private LocalEnhancedTrackStatusEntity _Item;
        public LocalEnhancedTrackStatusEntity Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value, nameof(Item));
        }

        int _TrackId;
        /// <summary>
        /// Lazy match from a '&lt;' to the nearest '&gt;'. So "&lt;b&gt;Closed&lt;/b&gt; now"
        /// becomes "Closed now", instead of one greedy match removing the text between the tags.
        /// </summary>
        private const string HTML_TAG_PATTERN = @"<.*?>";

        public TrackStatusDetailPageViewModel(int trackId)
        {
            Item = new LocalEnhancedTrackStatusEntity();
            _TrackId = trackId;
        }
        public async Task OnAppearing()
        {
            LocalEnhancedTrackStatusEntity item = await AppService.Database.GetLocalEnhancedTrackStatusEntityByIdAsync(_TrackId);
            item.Alternative = StripHTML(item.Alternative); 
            item.Details = StripHTML(item.Details);
            item.TrackDescription = StripHTML(item.TrackDescription);
            item.TrackName = StripHTML(item.TrackName);

            // Assigned only after every field is cleaned, so the view gets one change notification
            // carrying the final text.
            Item = item;
        }

        private static string StripHTML(string inputString)
        {

            // &nbsp; is removed outright rather than turned into a space; other entities stay as
            // they are.
            return Regex.Replace(inputString, HTML_TAG_PATTERN, string.Empty).Replace("&nbsp;","");
        }
    }
}
