/*
 * Manages downloads of offline map files stored as Azure blobs. OfflineMapService keeps
 * FileToDownload objects keyed by file id and builds the display list by merging catalogue entries
 * from AppService.Database with saved progress rows from AppService.UserDatabase. It turns user
 * actions into DownloadMessage and DownloadProgressMessage broadcasts through Xamarin.Forms
 * MessagingCenter. FileToDownload fetches its blob in 2 MiB ranges, writes each block at its
 * offset through the IImageResizer dependency service, and saves the byte count after each block
 * so that a later start resumes from there. Once every byte is present, the file is unzipped into
 * a Tiles folder for its tile type.
 */
using Zenvador.NormeTia.Core;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.MessageCenter;
using Zenvador.NormeTia.Core.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Zenvador.NormeTia.Core.Services
{

    /// <summary>
    /// Preserve with AllMembers keeps the Xamarin linker from removing any of this class's members.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class OfflineMapService : IOfflineMapService
    {
        /// <summary>
        /// Holds the last list built by GetOfflineDownloadItems and stays null until that method
        /// has run once.
        /// </summary>
        public ObservableCollection<Zenvador.NormeTia.Core.Models.OfflineDownloadItem> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Entries are added only by StartDownloadingFile and removed only by DeleteFileRecord.
        /// Every lookup takes the first entry whose FileId matches.
        /// </summary>
        public List<FileToDownload> FilesToDownload
        {
            get;
            set;
        }

        /// <summary>
        /// PercentDownload is a fraction, so 0.25 means a quarter of the bytes. A row strictly
        /// between 0 and 1 was left mid-transfer and is marked Paused. Rows at 0 (never started) or
        /// 1 (complete) keep their status.
        /// </summary>
        private static async Task cleanup()
        {
            List<DownloadStatusEntity> downloadItems = await AppService.UserDatabase.GetAllDownloadStatusEntityAsync();
            foreach (DownloadStatusEntity f in downloadItems)
            {
                if (f.PercentDownload > 0 && f.PercentDownload < 1)
                {
                    f.Status = "Paused";
                    await AppService.UserDatabase.SaveDownloadStatusEntityAsync(f, false);
                }
            }
        }
        public OfflineMapService()
        {
            FilesToDownload = new List<FileToDownload>();

            // Wait blocks the constructor until the reset has finished, so no stored row still
            // reads as in progress once the service exists.
            Task.Run(async () =>
            {
                await cleanup();
            }).Wait();


            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;



            // Only the Pause action is handled here, and it stops every entry with the message's
            // file id. Other actions on the "Download" channel are ignored by this subscription.
            // Errors are reported to App Center Crashes instead of escaping the messaging
            // callback.
            Xamarin.Forms.MessagingCenter.Subscribe<DownloadMessage>(this, "Download", (message) =>
            {
                try
                {
                    if (message.Action == "Pause")
                    {
                        foreach (FileToDownload f in FilesToDownload.Where(f => f.FileId == message.FileId))
                        {
                            f.StopDownloading();
                        }
                    }
                }
                catch (Exception x)
                {
                    Crashes.TrackError(x);
                }
            }, null);

        }

        /// <summary>
        /// The two checks are independent. Losing internet access stops every entry, and so does
        /// any profile list without WiFi, so a cellular-only connection also stops all downloads.
        /// Stopping an idle entry only sets its flag, which its next StartDownloading clears.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                if (e.NetworkAccess != NetworkAccess.Internet)
                {
                    foreach (FileToDownload f in FilesToDownload)
                    {
                        f.StopDownloading();
                    }
                }

                if (!e.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    foreach (FileToDownload f in FilesToDownload)
                    {
                        f.StopDownloading();
                    }
                }
            }
            catch (Exception x)
            {
                Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Each step tolerates absence: a missing progress row or a missing in-memory entry is
        /// skipped. DownloadDeletedMessage is sent in every case, so listeners can clear the item.
        /// </summary>
        public async Task DeleteFileRecord(int fileId)
        {
            // delete from database


            var downloadStatus = await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(fileId);
            if (downloadStatus != null)
            {
                await AppService.UserDatabase.DeleteDownloadStatusEntityAsync(downloadStatus);
            }

            var download = FilesToDownload.Where(f => f.FileId == fileId).FirstOrDefault();
            if (download != null)
            {
                FilesToDownload.Remove(download);
            }

            DownloadDeleteMessage status = new DownloadDeleteMessage
            {
                FileId = fileId,
            };
            Xamarin.Forms.MessagingCenter.Send<DownloadDeleteMessage>(status, "DownloadDeletedMessage");

        }

        /// <summary>
        /// Works in three passes: build items from the catalogue, attach tile codes, then overlay
        /// saved progress. The result is filtered before being stored.
        /// </summary>
        public async Task<ObservableCollection<OfflineDownloadItem>> GetOfflineDownloadItems()
        {
            try
            {

                // get all the tile service items
                List<LocalTileServiceEntity> tileServiceItems = await AppService.Database.GetAllLocalTileServiceEntityAsync();

                // turn them into display items for the viewable offline maps to download
                List<Zenvador.NormeTia.Core.Models.LocalDownloadEntity> items = await AppService.Database.GetAllLocalDownloadEntityAsync();
                // Every catalogue entry starts at 0 and "Not Downloaded". FileId and PkId both
                // take the entry's PkId, which is the key later matched against
                // DownloadStatusEntity.PkId.
                List<OfflineDownloadItem> lst = new List<OfflineDownloadItem>(items.Select(download => new OfflineDownloadItem()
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
                    PercentDone = 0,
                    DownloadStatus = "Not Downloaded"
                }));

                foreach (OfflineDownloadItem item in lst)
                {
                    // ItemType holds a tile service's PkId. An item with no matching tile service
                    // keeps its tile code unset.
                    LocalTileServiceEntity m = tileServiceItems.Where(t => t.PkId == item.ItemType).FirstOrDefault();
                    if (m != null)
                    {
                        item.TileServiceEntity_TileCode = m.TileCode;
                    }
                }

                // get any local files that might have downloaded or in progress of downloading
                // this is to display it to the users so that they can manage the downloads
                List<Zenvador.NormeTia.Core.Models.DownloadStatusEntity> localFiles = await AppService.UserDatabase.GetAllDownloadStatusEntityAsync();
                foreach (DownloadStatusEntity localFile in localFiles)
                {
                    // Progress rows with no matching catalogue entry are ignored.
                    OfflineDownloadItem item = lst.Where(i => i.FileId == localFile.PkId).FirstOrDefault();
                    if(item != null)
                    {
                        item.PercentDone = localFile.PercentDownload;
                        item.DownloadStatus = localFile.Status;
                        item.DownloadedLength = localFile.DownloadedLength;
                    }

                }

                // An item is kept if it has any progress or if its file name contains "2021". For
                // example, a never-started file whose name lacks that text is left out. Items is
                // replaced with a new collection on each call rather than updated in place.
                Items = new ObservableCollection<OfflineDownloadItem>(lst.Where(t => t.PercentDone > 0 || t.FileName.Contains("2021")).ToList());

            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see any database error.
                throw;
            }

            return Items;
        }

        /// <summary>
        /// Acts as a toggle and only broadcasts; it does not run the transfer itself. The first
        /// call for an id registers an entry and sends Start. Later calls send Pause while the
        /// entry is downloading and Start otherwise. The constructor's subscription acts on Pause.
        /// </summary>
        public void StartDownloadingFile(int fileId, string url, string tileType)
        {
            var fToDownload = FilesToDownload.Where(f => f.FileId == fileId).FirstOrDefault();
            if (fToDownload == null)
            {
                // The url argument becomes the entry's blob name.
                FilesToDownload.Add(new FileToDownload(url, fileId, tileType));
                DownloadMessage status = new DownloadMessage
                {
                    FileId = fileId,
                    Url = url,
                    TileType = tileType,
                    Action = "Start"
                };
                Xamarin.Forms.MessagingCenter.Send<DownloadMessage>(status, "Download");
            }
            else
            {
                if (fToDownload.IsDownloading)
                {
                    DownloadMessage status = new DownloadMessage
                    {
                        FileId = fileId,
                        Url = url,
                        TileType = tileType,
                        Action = "Pause"
                    };
                    Xamarin.Forms.MessagingCenter.Send<DownloadMessage>(status, "Download");
                }
                else
                {
                    DownloadMessage status = new DownloadMessage
                    {
                        FileId = fileId,
                        Url = url,
                        TileType = tileType,
                        Action = "Start"
                    };
                    Xamarin.Forms.MessagingCenter.Send<DownloadMessage>(status, "Download");

                }
            }
        }

        /// <summary>
        /// First broadcasts a progress update at 100% with status Deleting so the display changes
        /// at once, then sends a Delete action. The message fields are reused: Url carries the file
        /// name and TileType carries the path.
        /// </summary>
        public void StartDeleteFile(string path, string fileName, int fileId)
        {
            DownloadProgressMessage status = new DownloadProgressMessage
            {
                Percentage = 1,
                TotalBytesExpectedToWrite = 1,
                TotalBytesWritten = 1,
                FileId = fileId,
                Status = "Deleting"
            };
            // Publishing an update for progress
            Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(status, "DownloadProgressMessage");

            DownloadMessage deleteMessage = new DownloadMessage
            {
                FileId = fileId,
                Url = fileName,
                TileType = path,
                Action = "Delete"
            };
            Xamarin.Forms.MessagingCenter.Send<DownloadMessage>(deleteMessage, "Download");

        }

        /// <summary>
        /// Does nothing if no entry has this id.
        /// </summary>
        public void PauseDownloadingFile(int fileId)
        {
            var fToDownload = FilesToDownload.Where(f => f.FileId == fileId).FirstOrDefault();
            if (fToDownload != null)
            {
                fToDownload.StopDownloading();
            }
        }

        /// <summary>
        /// Stops a running entry or otherwise awaits a full download. An id without an entry does
        /// nothing, so StartDownloadingFile must have registered it first.
        /// </summary>
        public async Task DownloadOfflineMapFile(string fileName, int fileId, string tileType)
        {
            var fToDownload = FilesToDownload.Where(f => f.FileId == fileId).FirstOrDefault();
            if (fToDownload != null)
            {
                if (fToDownload.IsDownloading)
                {
                    fToDownload.StopDownloading();
                }
                else
                {
                    await fToDownload.StartDownloading();
                }
            }
        }
    }

    /// <summary>
    /// Runs one blob transfer. Its flags tell callers whether it is running and tell the loop when
    /// to stop between blocks.
    /// </summary>
    public class FileToDownload
    {
        private string _blobName;
        private int _fileId;
        private string _tileType;
        /// <summary>
        /// Checked by the download loop before each block.
        /// </summary>
        private bool _StopDownloading;
        private bool _IsDownloading;
        private bool _IsProcessing;
        /// <summary>
        /// Null until the first StartDownloading, which is why StopDownloading uses the
        /// null-conditional call.
        /// </summary>
        private CancellationTokenSource _cancelToken;

        public bool IsDownloading
        {
            get { return _IsDownloading; }
        }

        public int FileId
        {
            get { return _fileId; }
        }

        public FileToDownload(string blobName, int fileId, string tileType)
        {
            _blobName = blobName;
            _fileId = fileId;
            _tileType = tileType;
            _StopDownloading = false;
        }

        /// <summary>
        /// The flag covers the gap between blocks. Cancelling the token aborts a range request
        /// already in flight, which ends in the loop's inner catch.
        /// </summary>
        public void StopDownloading()
        {
            _StopDownloading = true;
            _cancelToken?.Cancel();
        }

        public async Task StartDownloading()
        {
            // A new token is made on every start, because a source that has been cancelled cannot
            // be reused for a resumed download; a stop that came while idle is cleared with it.
            _cancelToken = new CancellationTokenSource();
            _StopDownloading = false;
            // Set before the first await, so a toggle arriving during the transfer sees the entry
            // as running.
            _IsDownloading = true;

            try
            {
                var connectivity = Connectivity.NetworkAccess;

                // Builds the account from a SAS credential and a blob endpoint read from
                // environment variables, with fixed fallbacks when either is unset.
                var cloudStorageAccount = new CloudStorageAccount(
                        new StorageCredentials(Environment.GetEnvironmentVariable("NORMETIA_STORAGE_SAS") ?? "<SAS_TOKEN>"),
                        new Uri(Environment.GetEnvironmentVariable("NORMETIA_STORAGE_URL") ?? "https://examplestorageaccount.blob.core.windows.net"), null, null, null);


                string containerName = "maps-v3";
                // 2 * 1024 * 1024 = 2,097,152 bytes per range request.
                int segmentSize = 2 * 1024 * 1024;

                // download the whole file
                CloudBlobClient blobClient = cloudStorageAccount.CreateCloudBlobClient();
                CloudBlobContainer container = blobClient.GetContainerReference(containerName); ;
                var blob = container.GetBlockBlobReference(_blobName);

                // Loads the blob's properties; Properties.Length is read below and needs this
                // fetch first.
                await blob.FetchAttributesAsync();

                long blobLengthRemaining = blob.Properties.Length;
                long startPosition = 0;
                // The local file takes the blob's name.
                string saveFileName = _blobName;

                var downloadStatus = await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(_fileId);
                if (downloadStatus == null)
                {
                    downloadStatus = new DownloadStatusEntity();
                    downloadStatus.PkId = _fileId;
                    downloadStatus.LocalPath = saveFileName.ToString();
                    downloadStatus.Processsed = false;
                    downloadStatus.PercentDownload = 0;
                    downloadStatus.Status = "Downloading";
                    downloadStatus.URL = _blobName;
                    downloadStatus.FileSize = blob.Properties.Length;
                    await AppService.UserDatabase.SaveDownloadStatusEntityAsync(downloadStatus, true);
                    // The record is read back after saving so that downloadStatus is the stored row
                    // from then on, and later saves update that row instead of inserting another one.
                    downloadStatus = await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(_fileId);
                }
                else
                {
                    // Resumes from the saved byte count. For example, a 10,485,760-byte blob with
                    // 4,194,304 saved starts there with 6,291,456 remaining, which is three 2 MiB
                    // blocks.
                    startPosition = downloadStatus.DownloadedLength;
                    blobLengthRemaining -= startPosition;
                }

                // Equal values mean every byte is already present, so the loop is skipped and
                // processing follows. For a new row startPosition is 0, so only a zero-length blob
                // matches. The values set here are saved with the Processing status below.
                if(downloadStatus.FileSize == startPosition)
                {
                    downloadStatus.DownloadedLength = startPosition;
                    downloadStatus.PercentDownload = 1;
                    DownloadProgressMessage downloadedMessage = new DownloadProgressMessage
                    {
                        Percentage = 1,
                        TotalBytesExpectedToWrite = blob.Properties.Length,
                        TotalBytesWritten = startPosition,
                        FileId = _fileId,
                        Status = "Downloaded"
                    };
                    // Publishing an update for progress
                    Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(downloadedMessage, "DownloadProgressMessage");

                }
                else
                {
                    // A do-while, so at least one block is attempted even if the remaining length
                    // is already zero or less.
                    do
                    {
                        // break out in the middle if the download was stopped
                        if (_StopDownloading == true)
                        {
                            // On a stop, the row is saved as Resume and a progress update is sent
                            // before returning. The outer finally then clears the flags, and
                            // unzipping is not reached.
                            downloadStatus.Status = "Resume";
                            await AppService.UserDatabase.SaveDownloadStatusEntityAsync(downloadStatus, false);

                            // Publishing an update for progress
                            DownloadProgressMessage status = new DownloadProgressMessage
                            {
                                Percentage = downloadStatus.PercentDownload,
                                TotalBytesExpectedToWrite = blob.Properties.Length,
                                TotalBytesWritten = startPosition,
                                FileId = _fileId,
                                Status = downloadStatus.Status
                            };
                            Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(status, "DownloadProgressMessage");

                            return;
                        }

                        downloadStatus.Status = "Downloading";

                        // The last block is shorter. For example, 1,000,000 bytes remaining gives
                        // a 1,000,000-byte block.
                        long blockSize = Math.Min(segmentSize, blobLengthRemaining);
                        byte[] blobContents = new byte[blockSize];

                        try
                        {
                            using (var ms = new MemoryStream())
                            {
                                // Passing the token lets StopDownloading cancel this request
                                // mid-transfer.
                                await blob.DownloadRangeToStreamAsync(ms, startPosition, blockSize, null,
                                                      options: null, operationContext: null, cancellationToken: _cancelToken.Token);

                                // Rewinds the stream, because the download left its position at
                                // the end.
                                ms.Position = 0;
                                ms.Read(blobContents, 0, blobContents.Length);

                                // Writes at offset startPosition, so blocks from a resumed run
                                // land after the bytes already on disk.
                                DependencyService.Get<IImageResizer>().WriteBlockToFile(saveFileName, startPosition, blobContents);
                            }

                            // The counters advance only after a successful write. On failure
                            // DownloadedLength stays at the last completed block, and the next
                            // start fetches that block again.
                            startPosition += blockSize;
                            blobLengthRemaining -= blockSize;

                            downloadStatus.DownloadedLength = startPosition;
                            // For example, after two blocks of a 5,242,880-byte blob, 4,194,304 /
                            // 5,242,880 = 0.8.
                            downloadStatus.PercentDownload = (double)startPosition / (double)blob.Properties.Length;
                        }
                        catch (Exception)
                        {
                            // Any failure, including cancellation, marks the row Resume and leaves
                            // the method. The finally below still saves the row and sends
                            // progress, and the outer finally clears the flags.
                            downloadStatus.Status = "Resume";
                            return;
                        }
                        finally
                        {

                            // Runs after every block, whether it succeeded or failed, so the
                            // stored row and listeners stay in step with each attempt.
                            await AppService.UserDatabase.SaveDownloadStatusEntityAsync(downloadStatus, false);
                            DownloadProgressMessage progressMessage = new DownloadProgressMessage
                            {
                                BytesWritten = blockSize,
                                Percentage = (double)startPosition / (double)blob.Properties.Length,
                                TotalBytesExpectedToWrite = blob.Properties.Length,
                                TotalBytesWritten = startPosition,
                                FileId = _fileId,
                                Status = downloadStatus.Status
                            };

                            // Publishing an update for progress
                            Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(progressMessage, "DownloadProgressMessage");

                        }
                    } while (blobLengthRemaining > 0);

                    
                }

                // Processing is saved and broadcast before unzipping starts. If the unzip throws,
                // the row is left at Processing with Processsed true.
                downloadStatus.Processsed = true;
                downloadStatus.Status = "Processing";

                await AppService.UserDatabase.SaveDownloadStatusEntityAsync(downloadStatus, false);

                DownloadProgressMessage processingMessage = new DownloadProgressMessage
                {
                    Percentage = (double)startPosition / (double)blob.Properties.Length,
                    TotalBytesExpectedToWrite = blob.Properties.Length,
                    TotalBytesWritten = startPosition,
                    FileId = _fileId,
                    Status = downloadStatus.Status
                };

                // Publishing an update for progress
                Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(processingMessage, "DownloadProgressMessage");

                if (_IsProcessing == false)
                {
                    // Extracts the downloaded file into a "Tiles/" folder named by the tile type,
                    // then saves the row as Downloaded and broadcasts that status.
                    DependencyService.Get<IImageResizer>().UnZip(saveFileName, "Tiles/" + _tileType, _blobName, "");

                    downloadStatus.Processsed = true;
                    downloadStatus.Status = "Downloaded";
                    await AppService.UserDatabase.SaveDownloadStatusEntityAsync(downloadStatus, false);

                    DownloadProgressMessage downloadedMessage = new DownloadProgressMessage
                    {
                        Percentage = (double)startPosition / (double)blob.Properties.Length,
                        TotalBytesExpectedToWrite = blob.Properties.Length,
                        TotalBytesWritten = startPosition,
                        FileId = _fileId,
                        Status = downloadStatus.Status
                    };

                    // Publishing an update for progress
                    Xamarin.Forms.MessagingCenter.Send<DownloadProgressMessage>(downloadedMessage, "DownloadProgressMessage");
                }


            }
            catch (Exception)
            {
                // Rethrows unchanged to the caller; the finally below still runs as the exception
                // leaves.
                throw;
            }
            finally
            {
                // Clears all three flags on every exit (stop, failure, exception or completion),
                // so IsDownloading reads false and a later StartDownloading can begin again.
                _IsProcessing = false;
                _StopDownloading = false;
                _IsDownloading = false;

            }
        }
    }
}
