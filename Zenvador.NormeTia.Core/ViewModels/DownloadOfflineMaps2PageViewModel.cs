/*
 * Builds the offline map pack list by joining pack rows from the app database with download status
 * rows from the user database on PkId. Each pack becomes an OfflineDownloadItem2. Its status text
 * is worked out again whenever its percentage or status is set. Its tap command fetches a zip
 * archive in parts and writes the bytes to a local file path.
 */
namespace Zenvador.NormeTia.Core.ViewModels
{
    using Autofac;
    using Zenvador.NormeTia.Core.Models;
    using Zenvador.NormeTia.Core.Services;
    using Zenvador.NormeTia.Core.Helpers;
    using Zenvador.NormeTia.Core.Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// Lists the offline map packs from the local database, each with its stored download progress
    /// and status, else zero progress and "Not Downloaded".
    /// </summary>
    public class DownloadOfflineMaps2PageViewModel : ViewModelBaseModel
    {
        ITrailService _trailService;
        private List<OfflineDownloadItem2> _Items;

        public List<OfflineDownloadItem2> Items
        {
            get => _Items;

            set => SetProperty(ref _Items, value);
        }

        public DownloadOfflineMaps2PageViewModel()
        {
            _trailService = IoC.Container.Resolve<ITrailService>();
            // Items starts empty, so the list binding has a collection before OnAppearing replaces
            // it.
            Items = new List<OfflineDownloadItem2>();
        }

        public async Task OnAppearing()
        {
            var items = await AppService.Database.GetAllLocalDownloadEntityAsync();

            // A pack with no download status row starts as "Not Downloaded" with PercentDone 0.
            var localFiles = await AppService.UserDatabase.GetAllDownloadStatusEntityAsync();

            // For each pack the status rows are searched by PkId three separate times. When
            // several rows share a PkId, the first one wins. When no row matches, DownloadedLength
            // also falls to 0.
            var list = items.Select(download => new OfflineDownloadItem2
            {
                FileId = download.PkId,
                URL = download.URL,
                FileName = download.FileName,
                FileDescription = download.FileDescription,
                FileSize = download.FileSize,
                PkId = download.PkId,
                ItemSubType = download.ItemSubType,
                ItemType = download.ItemType,
                DisplayOrder = download.DisplayOrder,
                PercentDone = localFiles.Where(f => f.PkId == download.PkId).Select(f => f.PercentDownload).FirstOrDefault(),
                DownloadStatus = localFiles.Where(f => f.PkId == download.PkId).Select(f => f.Status).FirstOrDefault() ?? "Not Downloaded",
                DownloadedLength = localFiles.Where(f => f.PkId == download.PkId).Select(f => f.DownloadedLength).FirstOrDefault()
            });

            // ToList runs the Select once, and the result replaces the whole list through
            // SetProperty instead of filling the old one.
            Items = list.ToList();
        }
    }

    /// <summary>
    /// One offline pack as shown in the list. Setting either PercentDone or DownloadStatus reruns
    /// SetStatusMessage, so StatusMessage follows both values.
    /// </summary>
    public class OfflineDownloadItem2
    {
        private ICommand tapCommand;

        private double _PercentDone;
        private string _DownloadStatus = string.Empty;
        private string _StatusMessage = string.Empty;

        public OfflineDownloadItem2()
        {
            tapCommand = new Command(OnTapped);
        }

        public ICommand TapCommand
        {
            get { return tapCommand; }
        }

        /// <summary>
        /// Nothing happens unless the command parameter is a string. That string becomes both the
        /// archive name in the download address and the name handed to the file helper for the
        /// local path.
        /// </summary>
        void OnTapped(object s)
        {
            if (s is string path)
            {
                DownloadEngine downloadEngine = new DownloadEngine();
                var url = $"https://maps-storage.example/maps/{s}.zip";
                downloadEngine.SplitDownloadArray(url, 8.0, path, data =>
                {
                    // The completion callback writes all received bytes in one call, replacing any
                    // file already at that path.
                    System.IO.File.WriteAllBytes(IoC.Container.Resolve<IFileHelperService>().GetLocalFilePath(path), data);
                    Console.WriteLine("Done!");
                });
            }
        }

        public int PkId { get; set; }

        public string DownloadStatus
        {
            get => _DownloadStatus;
            set
            {
                _DownloadStatus = value;
                SetStatusMessage();
            }
        }

        public string StatusMessage
        {
            get => _StatusMessage;
            set
            {
                _StatusMessage = value;
            }
        }

        public double PercentDone
        {
            get => _PercentDone;
            set
            {
                _PercentDone = value;
                SetStatusMessage();
            }
        }

        public int FileId { get; set; }

        public string FileName { get; set; }
        public string FileDescription { get; set; }

        public string Blob { get; set; }

        public string URL { get; set; }                       
        public int ItemType { get; set; }
        public string ItemSubType { get; set; }

        public string TileServiceEntity_Id { get; set; }
        public string TileServiceEntity_TileCode { get; set; }
        public string TrailEntity_Id { get; set; }
        public int DisplayOrder { get; set; }

        public int FileSize { get; set; }

        public long DownloadedLength { get; set; }

        /// <summary>
        /// The first matching rule wins, and a state that matches no rule keeps the previous
        /// message. Example: PercentDone 0.4 with status "Downloading" leaves StatusMessage
        /// unchanged. In OnAppearing's initializer, PercentDone is set before DownloadStatus, so
        /// this runs twice, first with an empty status. With FileSize 120, PercentDone 0 and "Not
        /// Downloaded", both runs give "120 Mb".
        /// </summary>
        private void SetStatusMessage()
        {
            // With PercentDone 0 and status "Waiting...", this rule is skipped so that the last
            // rule can show "Waiting...".
            if (PercentDone == 0.0 && DownloadStatus != "Waiting...")
            {
                StatusMessage = $"{FileSize} Mb";
                return;
            }

            // This is exact equality, so only a stored value of exactly 1.0 counts as finished.
            if (PercentDone == 1.0)
            {
                if (DownloadStatus == "Processing")
                {
                    StatusMessage = "Processing";
                    return;
                }

                if (DownloadStatus == "Deleting")
                {
                    StatusMessage = "Deleting";
                    return;
                }

                StatusMessage = "Downloaded";
                return;
            }

            if (DownloadStatus == "Waiting...")
            {
                StatusMessage = "Waiting...";
                return;
            }
        }
    }
}
