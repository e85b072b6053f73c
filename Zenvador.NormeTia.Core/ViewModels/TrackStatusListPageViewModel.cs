/*
 * Backs the track status list. On appearing it builds a "Refreshed" caption from the sync record
 * of the TrailUserCommentEntity table. It then replaces Items with a projection of every
 * non-deleted enhanced track status. The download command itself performs no sync; it only sends
 * "Sync" on the "page" message.
 */
using Zenvador.NormeTia.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Zenvador.NormeTia.Core.Views;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrackStatusListPageViewModel : ViewModelBaseModel
    {
        private List<TrailStatusItem> _Items;
        public List<TrailStatusItem> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value, nameof(Items));
        }

        private string _LastRefreshedAt;

        #region Statuses

        public System.Windows.Input.ICommand DownloadLatestInfo { get; private set; }

        #endregion

        public TrackStatusListPageViewModel()
        {
            Items = new List<TrailStatusItem>();

            DownloadLatestInfo = new Command(DownloadLatestInfoClick);

        }

        public string LastRefreshedAt
        {
            get => _LastRefreshedAt;
            set => SetProperty(ref _LastRefreshedAt, value, nameof(LastRefreshedAt));
        }

        private void DownloadLatestInfoClick()
        {
            MessagingCenter.Send(this, "page", "Sync");
        }

        public async Task OnAppearing()
        {
            var status = (await AppService.Database.GeLocalSyncEntityByTableNameAsync("TrailUserCommentEntity")).FirstOrDefault();
            if (status != null)
            {

                // Falls back to LastRequestDate when LastUpdatedAt is null.
                var lastSyncTime = (status.LastUpdatedAt != null) ? status.LastUpdatedAt.Value : status.LastRequestDate;

                // Both parts are shown in local time; with no sync record the caption keeps its
                // previous value, which is null on first load.
                LastRefreshedAt = $"Refreshed {(lastSyncTime.LocalDateTime.TimeAgo())} at {lastSyncTime.ToLocalTime()}";
            }

            List<LocalEnhancedTrackStatusEntity> lstStatus = await AppService.Database.GetAllLocalEnhancedTrackStatusEntityAsync();
            // A fresh list is assigned rather than the existing one changed, because List raises
            // no change notifications and only the property setter signals the view. EncodedPath,
            // Order, Deleted and the timestamps are not copied.
            Items = lstStatus.Where(t => !t.Deleted).Select(t => new TrailStatusItem
            {
                TrackName = t.TrackName,
                TrackDescription = t.TrackDescription,
                ToText = t.ToText,
                ToDate = t.ToDate,
                PkId = t.PkId,               
                Alternative = t.Alternative,
                Details = t.Details,
                FromDate = t.FromDate,
                FromText = t.FromText
            }).ToList();
        }
    }
}
