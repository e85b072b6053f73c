/*
 * Tests offline map packs from blob download to deletion, using the app's own services and the
 * blob emulator's development storage account. Service() resolves the offline map service and, if
 * the run has not set the storage variables, first points them at the emulator's maps container.
 * Until subscribes to MessagingCenter before it runs the starting action, records every message of
 * its type under the key, and waits up to 30 seconds for one that closes the wait. The tests share
 * AppHost.Data's files folder and the user database with other tests, so the download tests first
 * delete any record left under their file id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Xamarin.Forms;
using Xunit;
using Zenvador.NormeTia.Core.CustomControles;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.MessageCenter;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Views;

namespace NormeTia.Tests
{
    /// <summary>
    /// Offline map packs, downloaded from Azurite (stubs/azurite/start.sh, which .ci/run starts).
    /// </summary>
    public class OfflineMapTests
    {
        /// <summary>
        /// Tile code that the first test passes both to the service and to GetMapTile, so the tiles
        /// it looks up are the ones the pack unpacked.
        /// </summary>
        const string TileCode = "NZLinzTopo50";

        /// <summary>
        /// Builds a new container reference from the development account on every read; the resume
        /// test uploads its own blob into this container.
        /// </summary>
        static CloudBlobContainer Maps => CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("maps-v3");

        /// <summary>The running app, pointed at Azurite when the run has not set the storage settings.</summary>
        static IOfflineMapService Service()
        {
            // The property is read only for its getter's effect and the value is thrown away; the
            // same line opens several tests here.
            _ = AppHost.Data;
            // Runs only when the URL is unset, so a run that supplies its own storage URL and SAS
            // keeps both.
            if (Environment.GetEnvironmentVariable("NORMETIA_STORAGE_URL") == null)
            {
                Environment.SetEnvironmentVariable("NORMETIA_STORAGE_URL", CloudStorageAccount.DevelopmentStorageAccount.BlobEndpoint.ToString());
                // Container-level token that allows reads only and expires one hour after it is
                // made.
                Environment.SetEnvironmentVariable("NORMETIA_STORAGE_SAS", Maps.GetSharedAccessSignature(new SharedAccessBlobPolicy
                {
                    Permissions = SharedAccessBlobPermissions.Read,
                    SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
                }));
            }
            // Both variables are set before this call, and the method keeps that order.
            return IoC.Container.Resolve<IOfflineMapService>();
        }

        /// <summary>Does <paramref name="start"/> and collects the messages of type T under key until one fits <paramref name="last"/>.</summary>
        static async Task<List<T>> Until<T>(string key, Func<T, bool> last, Func<Task> start, Action<T> each = null) where T : class
        {
            // Holds every message of type T under the key, from any file id, so callers filter by
            // FileId themselves. The lock guards the list because the handler may run on a thread
            // other than the test's.
            var seen = new List<T>();
            // With asynchronous continuations the awaiting test resumes on its own, not inline
            // inside the message handler that completed it.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A fresh subscriber object makes the Unsubscribe below remove only this subscription.
            var subscriber = new object();
            MessagingCenter.Subscribe<T>(subscriber, key, m =>
            {
                lock (seen)
                    seen.Add(m);
                // Runs after the message is recorded and before the closing check; the resume test
                // uses it to stop the download from inside the handler.
                each?.Invoke(m);
                // TrySetResult lets later matching messages arrive without throwing on a task that
                // is already complete.
                if (last(m))
                    done.TrySetResult(true);
            });
            // The subscription is in place before start runs, so messages sent straight away are
            // not lost.
            try
            {
                await start();
                // If the 30-second delay wins the race the assertion fails, and its message names
                // the key that never closed.
                Assert.True(await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(30))) == done.Task, "timed out waiting for " + key);
                return seen;
            }
            finally
            {
                // Unsubscribes even when the assertion throws, so messages from later tests do not
                // land in this list.
                MessagingCenter.Unsubscribe<T>(subscriber, key);
            }
        }

        [Fact]
        public async Task PackDownloadsThroughTheServiceServesItsTilesAndIsDeleted()
        {
            const int fileId = 9001;
            const string pack = "NZTopo50-2021-SouthIsland-North.zip";
            var service = Service();
            var tiles = DependencyService.Get<IImageResizer>();
            // Removes a record left under this id by an earlier run, so the download starts from
            // nothing.
            await service.DeleteFileRecord(fileId);

            // A tap sends "Start"; the head's DownloadService runs the download.
            var progress = await Until<DownloadProgressMessage>("DownloadProgressMessage", m => m.FileId == fileId && m.Status == "Downloaded",
                () => { service.StartDownloadingFile(fileId, pack, TileCode); return Task.CompletedTask; });

            // Distinct keeps the order in which statuses first appear, so repeats are allowed but
            // the three statuses must first show up in exactly this order.
            Assert.Equal(new[] { "Downloading", "Processing", "Downloaded" }, progress.Where(m => m.FileId == fileId).Select(m => m.Status).Distinct());
            // Last is the Downloaded message that ended the wait, and it must report a Percentage
            // of 1.
            Assert.Equal(1, progress.Last().Percentage);
            Assert.Equal("Downloaded", (await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(fileId)).Status);
            // The last argument is the zoom. The tile at 1282 is in the pack and its neighbour at
            // 1283 is not, which shows that only the pack's tiles are served.
            Assert.NotNull(await tiles.GetMapTile(TileCode, 2011, 1282, 11));
            Assert.Null(await tiles.GetMapTile(TileCode, 2011, 1283, 11));

            // The second offline maps page lists the pack with its stored status.
            var catalogRow = new LocalDownloadEntity { PkId = fileId, FileName = pack, URL = pack, FileSize = 1 };
            // The catalog row makes the page list the pack; FileSize is only there to fill the
            // row.
            await AppService.Database.SaveLocalDownloadEntityAsync(catalogRow, true);
            var page2 = new DownloadOfflineMaps2PageViewModel();
            // The row is deleted right after the page loads, so it does not stay in the catalog
            // for other tests; the page's Items already hold it.
            await page2.OnAppearing();
            await AppService.Database.DeleteLocalDownloadEntityAsync(catalogRow);
            var row2 = page2.Items.Single(i => i.FileId == fileId);
            // The row's progress and texts come from the status stored by the download, not from
            // the catalog row.
            Assert.Equal((1.0, "Downloaded", "Downloaded"), (row2.PercentDone, row2.DownloadStatus, row2.StatusMessage));

            // A tap on the downloaded row sends "Delete": the pack's tiles, its archive and its record go.
            await Until<DownloadDeleteMessage>("DownloadDeletedMessage", m => m.FileId == fileId,
                () => { service.StartDeleteFile(TileCode, pack, fileId); return Task.CompletedTask; });

            // After the delete message, the record, the tile and the archive under the files
            // folder must all be gone.
            Assert.Null(await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(fileId));
            Assert.Null(await tiles.GetMapTile(TileCode, 2011, 1282, 11));
            Assert.False(File.Exists(Path.Combine(AppHost.Data, "files", pack)));
        }

        [Fact]
        public async Task PausedDownloadResumesFromTheStoredLengthIntoTheSameFile()
        {
            const int fileId = 9002;
            const string blob = "resume-test.zip", tileType = "ResumeTest";
            var service = Service();
            await service.DeleteFileRecord(fileId);

            // A pack of 5 MB that does not compress, so it takes three blocks of at most 2 MB.
            var bytes = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. The entry
            // stream is disposed before the archive, and disposing the archive writes the finished
            // zip into bytes.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry("7/1/1.png", CompressionLevel.NoCompression).Open())
            {
                // 5 × 1,048,576 = 5,242,880 random bytes from seed 7, stored uncompressed. After
                // two blocks of 2,097,152 bytes (4,194,304 in all), just over 1 MB plus the zip
                // headers is left for the third block.
                var noise = new byte[5 * 1024 * 1024];
                new Random(7).NextBytes(noise);
                entry.Write(noise, 0, noise.Length);
            }
            byte[] pack = bytes.ToArray();
            // A fresh emulator has no container, so it is created before the upload.
            await Maps.CreateIfNotExistsAsync();
            // Each run overwrites the same blob with newly built bytes.
            await Maps.GetBlockBlobReference(blob).UploadFromByteArrayAsync(pack, 0, pack.Length);

            // Paused after the first block.
            var download = new FileToDownload(blob, fileId, tileType);
            // Drives FileToDownload directly, not through the service. The per-message callback
            // stops the download on its first Downloading message for this id, and the wait ends
            // on the Resume status that the stop produces.
            var first = await Until<DownloadProgressMessage>("DownloadProgressMessage", m => m.FileId == fileId && m.Status == "Resume",
                download.StartDownloading, m => { if (m.FileId == fileId && m.Status == "Downloading") download.StopDownloading(); });

            const long block = 2 * 1024 * 1024;
            var stored = await AppService.UserDatabase.GetDownloadStatusEntityByIdAsync(fileId);
            // The stored length equals exactly one block, so the next start has a known offset to
            // resume from.
            Assert.Equal(("Resume", block), (stored.Status, stored.DownloadedLength));
            // Exactly two messages arrive in the first run, the Downloading one that caused the
            // stop and the Resume one, and both report one block written.
            Assert.Equal(new[] { block, block }, first.Select(m => m.TotalBytesWritten));

            // A pause that comes while the download is stopped (or a lost connection) does not end the next start.
            download.StopDownloading();
            var second = await Until<DownloadProgressMessage>("DownloadProgressMessage", m => m.FileId == fileId && m.Status == "Downloaded", download.StartDownloading);

            // Counting goes on from the stored length: 2 × 2,097,152 = 4,194,304 and then the full
            // archive length, with no count restarting from zero.
            Assert.Equal(new long[] { 2 * block, pack.Length }, second.Where(m => m.Status == "Downloading").Select(m => m.TotalBytesWritten));
            // The file matches byte for byte, so the resumed bytes were appended at the stored
            // offset in the same file, not written to a new one.
            Assert.Equal(pack, File.ReadAllBytes(Path.Combine(AppHost.Data, "files", blob)));
            // The single entry unpacks to the 5,242,880 bytes written above, served as the zoom 7
            // tile.
            Assert.Equal(5 * 1024 * 1024, (await DependencyService.Get<IImageResizer>().GetMapTile(tileType, 1, 1, 7)).Length);

            // Removes this pack's unpacked tiles and its record, so the next run of this test
            // starts from nothing.
            await DependencyService.Get<IImageResizer>().DeleteUnZippedFiles(tileType, blob, fileId);
            await service.DeleteFileRecord(fileId);
        }

        [Fact]
        public async Task RowShowsProgressAndStatusAsTheyChange()
        {
            _ = AppHost.Data;
            // A FileSize of 12 is what produces the "12 Mb" text checked below.
            var item = new OfflineDownloadItem { FileSize = 12, DownloadStatus = "Not Downloaded" };
            var row = new DownloadOfflineMapsItem(item);
            // The casts depend on the row's layout: its second child is a StackLayout that holds
            // the progress circle and then the status label, so reordering those children breaks
            // this test.
            var circle = (CircularProgressControl)((StackLayout)row.Children[1]).Children[0];
            var status = (Label)((StackLayout)row.Children[1]).Children[1];
            // Bindings apply on the main thread, where the page's message handlers change the item.
            Func<double, string, Task<(double, string)>> shown = (percent, downloadStatus) => Device.InvokeOnMainThreadAsync(() =>
            {
                // Sets the item and reads the controls back in one main-thread callback, after the
                // bindings have applied the change.
                item.PercentDone = percent;
                item.DownloadStatus = downloadStatus;
                return (circle.Progress, status.Text);
            });

            // Before any change, the row shows no progress and the size text.
            Assert.Equal((0.0, "12 Mb"), (circle.Progress, status.Text));
            Assert.Equal((0.0, "Waiting..."), await shown(0, "Waiting..."));
            // While Downloading, the circle follows the percentage but the label still reads
            // Waiting....
            Assert.Equal((0.5, "Waiting..."), await shown(0.5, "Downloading"));
            Assert.Equal((1.0, "Processing"), await shown(1, "Processing"));
            Assert.Equal((1.0, "Downloaded"), await shown(1, "Downloaded"));
            // Going back to Not Downloaded returns the row to no progress and the size text.
            Assert.Equal((0.0, "12 Mb"), await shown(0, "Not Downloaded"));

            // A tap while the pack is being deleted starts no download.
            await shown(1, "Deleting");
            // The command gets the item while its status is Deleting, and that status must stay
            // unchanged.
            row.TapCommand.Execute(item);
            Assert.Equal("Deleting", item.DownloadStatus);
        }
    }
}
