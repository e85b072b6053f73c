/*
 * Syncs the app with the backend at NORMETIA_BACKEND_URL through SyncService and RestService. It
 * checks the local databases against counts and rows that RestService reports from the backend.
 * Sync() resets the URL, runs a full sync, fails on any error event and returns the event messages
 * in order. Tests that point the URL or the network elsewhere put them back in finally blocks, so
 * later syncs reach the backend again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.Services;

namespace NormeTia.Tests
{
    /// <summary>
    /// Syncs the started app with the backend stand-in (stubs/NormeTia.Backend, at NORMETIA_BACKEND_URL,
    /// started before the tests). The backend keeps what earlier runs uploaded, so the tests look
    /// only at rows they made themselves or count against the backend's own totals.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// Read once, when the class is first used; the tests that change the variable set it back
        /// to this value.
        /// </summary>
        static readonly string Backend = Environment.GetEnvironmentVariable("NORMETIA_BACKEND_URL") ?? "http://127.0.0.1:5080/";

        static async Task<List<string>> Sync()
        {
            _ = AppHost.Data;
            // Set again on every call, because other tests point the variable elsewhere.
            Environment.SetEnvironmentVariable("NORMETIA_BACKEND_URL", Backend);
            var service = new SyncService();
            var events = new List<SyncEventArgs>();
            service.SyncEvent += (s, e) => events.Add(e);
            await service.SyncAllData();
            // The error messages are joined and compared with an empty string, so a failure shows
            // them.
            Assert.Equal("", string.Join(" ", events.Where(e => e.HasError).Select(e => e.ErrorMessage)));
            // The last event must carry the done message.
            Assert.Equal("Done Downloading Data...", events.Last().Message);
            return events.Select(e => e.Message).ToList();
        }

        /// <summary>How many rows of a table the backend holds, asked through the app's RestService.</summary>
        static async Task<int> BackendRows(string table)
        {
            var header = new SyncReqestHeader();
            // The request date lies far in the past, so ChangeCount counts every row the backend
            // holds for the table.
            header.SyncRequestTables.Add(new SyncRequestTable { TableName = table, LastRequestDate = new DateTime(2000, 1, 1) });
            var response = await new RestService().PostSyncReqest(header, new CancellationTokenSource());
            // Only one table was asked for, so the response must have exactly one table.
            return response.SyncReqestHeaderResponseTables.Single().ChangeCount;
        }

        static async Task<List<string>> HutComments() =>
            (await AppService.Database.GetAllLocalTrailUserCommentEntityForCommentControlAsync(Constants.EntityType.Hut, 1)).Select(c => c.CommentMessage).ToList();

        [Fact]
        public async Task SyncFillsTheLocalDatabaseFromTheBackend()
        {
            await Sync();

            var tracks = await AppService.Database.GetAllLocalTrackEntityAsync();
            // After the sync, the local track count equals the backend's row count.
            Assert.Equal(await BackendRows("TrackEntity"), tracks.Count);
            // The first section's path decodes (lat, lng, elevation) to where its km marker stands.
            var first = tracks.OrderBy(t => t.TrackOrder).First();
            // Decodes the first point of the first track by TrackOrder, with its elevation.
            var start = GoogleMapsPolylineConverter.Decode(first.EncodedPath).First();
            // Single requires exactly one type 1 POI at the track's starting km.
            var marker = (await AppService.Database.GetAllPOIEntityAsync()).Single(p => p.POITypeID == 1 && p.KmMarker == (double)first.FromKm);
            // Earlier, Haversine results are added to km values, so 0.05 here means 50 metres.
            Assert.True(Haversine.Calculate(start.Lat, start.Lng, marker.Latitude, marker.Longitude) < 0.05);
            Assert.True(start.Elevation > 0);

            // Every hut and campsite pin finds its DOC record.
            var pins = (await AppService.Database.GetAllPOIEntityAsync()).Where(p => p.AssetId != 0).ToList();
            var huts = (await AppService.Database.GetAllLocalDocHutEntityAsync()).ToDictionary(h => h.AssetId, h => h.Name);
            var campsites = (await AppService.Database.GetAllLocalDocCampsiteEntityAsync()).ToDictionary(c => c.AssetId, c => c.Name);
            Assert.Contains(pins, p => p.POITypeID == 2);
            Assert.Contains(pins, p => p.POITypeID == 3);
            // Type 2 pins look up huts and all others look up campsites. The indexer throws if an
            // asset id has no record, and ToDictionary above throws on duplicate asset ids.
            Assert.All(pins, p => Assert.Equal(p.Name, (p.POITypeID == 2 ? huts : campsites)[p.AssetId]));
            var synced = await AppService.Database.GetAllLocalSyncEntityAsync();
            // Each listed table must have exactly one sync record with a LastUpdatedAt.
            Assert.All(new[] { "POITypeEntity", "POIEntity", "TrackEntity", "DownloadEntity", "TileServiceEntity", "EnhancedTrackStatusEntity", "DocHutEntity" },
                t => Assert.NotNull(synced.Single(s => s.TableName == t).LastUpdatedAt));
        }

        [Fact]
        public async Task TablesOfMoreThanOnePageArriveWhole()
        {
            await Sync();

            int total = await BackendRows("POIEntity");
            // More than 100 rows, which is more than one page of a hundred as set out below.
            Assert.True(total > 100);
            Assert.Equal(total, (await AppService.Database.GetAllPOIEntityAsync()).Count);
            var record = (await AppService.Database.GeLocalSyncEntityByTableNameAsync("POIEntity")).Single();
            // After the whole table has arrived, the paging cursor and the count of outstanding
            // records are both back at 0.
            Assert.Equal(0, record.CurrentPkId);
            Assert.Equal(0, record.CurrentOutstandingRecords);
        }

        [Fact]
        public async Task SecondSyncFetchesOnlyWhatChanged()
        {
            await Sync();
            int pois = (await AppService.Database.GetAllPOIEntityAsync()).Count;
            // Other walkers' comments reach the backend between the two syncs: a hundred, so they fill
            // one page exactly and the page after it comes back empty.
            string message = "window " + Guid.NewGuid();
            var upload = new SyncTrailUserCommentData();
            for (int i = 0; i < 100; i++)
                upload.SyncData.Add(new TrailUserCommentEntity { CommentMessage = i == 0 ? message : message + " " + i, EntityType = Constants.EntityType.Hut, EntityId = 1, CreatedAt = DateTime.UtcNow });
            // Posted straight to the backend, as another device would, not stored in the local
            // database.
            Assert.True(await new RestService().PostTrailUserCommentData(upload, new CancellationTokenSource()));

            var messages = await Sync();

            // Apart from the "Downloading Updates" message, every download message must be for
            // comments, since only that table changed between the two syncs.
            var downloads = messages.Where(m => m.StartsWith("Downloading ") && m != "Downloading Updates").ToList();
            Assert.NotEmpty(downloads);
            Assert.All(downloads, m => Assert.StartsWith("Downloading Comments Data", m));
            Assert.Single(await HutComments(), message);
            // No POI rows were added by the second sync.
            Assert.Equal(pois, (await AppService.Database.GetAllPOIEntityAsync()).Count);
        }

        [Fact]
        public async Task UploadsAreDeletedOnceAcceptedAndCommentsComeBack()
        {
            _ = AppHost.Data;
            string id = Guid.NewGuid().ToString("N");
            // Saved as unprocessed with a unique id, so only this test's rows are checked.
            await AppService.UserDatabase.SaveUserCommentEntityAsync(new UserCommentEntity { CommentMessage = "feedback " + id, Status = "Not Processed", CreatedAt = DateTime.UtcNow }, true);
            await AppService.UserDatabase.SaveTrailUserCommentEntityAsync(new TrailUserCommentEntity { CommentMessage = "comment " + id, EntityType = Constants.EntityType.Hut, EntityId = 1, CreatedAt = DateTime.UtcNow }, true);
            Func<Task<bool>> pending = async () =>
                (await AppService.UserDatabase.GetAllUserCommentEntityByProcessedStatusAsync(false)).Any(c => c.CommentMessage == "feedback " + id)
                && (await AppService.UserDatabase.GetAllTrailUserCommentEntityByProcessedStatusAsync(false)).Any(c => c.CommentMessage == "comment " + id);

            // A batch the backend never accepts stays for the next sync.
            Environment.SetEnvironmentVariable("NORMETIA_BACKEND_URL", "http://127.0.0.1:9/");
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(() => new SyncService().SyncUserData());
            }
            finally
            {
                // Restored before the assertions run, so a failure here does not leave the next
                // tests pointed at port 9.
                Environment.SetEnvironmentVariable("NORMETIA_BACKEND_URL", Backend);
            }
            // Both rows are still pending after the failed attempt.
            Assert.True(await pending());

            await Sync();

            // After a sync that succeeds, neither row is pending any more.
            Assert.DoesNotContain(await AppService.UserDatabase.GetAllUserCommentEntityByProcessedStatusAsync(false), c => c.CommentMessage == "feedback " + id);
            Assert.DoesNotContain(await AppService.UserDatabase.GetAllTrailUserCommentEntityByProcessedStatusAsync(false), c => c.CommentMessage == "comment " + id);
            using (var http = new HttpClient())
                Assert.Contains("feedback " + id, await http.GetStringAsync(new Uri(new Uri(Backend), "api/upload/usercomments")));
            // The uploaded hut comment comes back down into the local comments for that hut.
            Assert.Contains("comment " + id, await HutComments());
        }

        [Fact]
        public void WelcomePageShowsRetryAndSkipOfflineAndSyncsOnline()
        {
            _ = AppHost.Data;
            Environment.SetEnvironmentVariable("NORMETIA_BACKEND_URL", Backend);
            // Set to none for the offline part and cleared in the finally block below.
            Environment.SetEnvironmentVariable("NORMETIA_NETWORK", "none");
            try
            {
                // Retry while offline must show the connection prompt and a Skip button.
                string offline = AppHost.Run("menu Sync_Data") + AppHost.Run("tap Retry") + AppHost.Run("show");
                Assert.Contains("Make sure you are connected to the internet and retry.", offline);
                Assert.Contains("[Skip]", offline);
                Assert.Contains("(MapPage)", AppHost.Run("tap Skip") + AppHost.Run("show"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORMETIA_NETWORK", null);
            }
            // With the variable cleared, opening the sync page completes a sync.
            Assert.Contains("Done Downloading Data...", AppHost.Run("menu Sync_Data") + AppHost.Run("show"));
            Assert.Contains("(MapPage)", AppHost.Run("back") + AppHost.Run("show"));
        }

        [Fact]
        public void RetrySyncsOnceTheInternetIsBackAfterTheDeviceLostIt()
        {
            _ = AppHost.Data;
            Environment.SetEnvironmentVariable("NORMETIA_BACKEND_URL", Backend);
            Environment.SetEnvironmentVariable("NORMETIA_NETWORK", "none");
            // Invokes Connectivity's private static ConnectivityChanged delegate by reflection,
            // with a null sender and the given access.
            Action<NetworkAccess> changed = access => ((Delegate)typeof(Connectivity).GetField("ConnectivityChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
                .DynamicInvoke(null, new ConnectivityChangedEventArgs(access, Connectivity.ConnectionProfiles));
            try
            {
                // The page opens offline and offers Retry.
                Assert.Contains("[Retry]", AppHost.Run("menu Sync_Data") + AppHost.Run("show"));
                // The phone reports that it lost internet while the page is open, then has it again.
                changed(NetworkAccess.None);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORMETIA_NETWORK", null);
            }
            // The network returns only after the variable is cleared, and a Retry then completes a
            // sync.
            changed(NetworkAccess.Internet);
            Assert.Contains("Done Downloading Data...", AppHost.Run("tap Retry") + AppHost.Run("show"));
            Assert.Contains("(MapPage)", AppHost.Run("back") + AppHost.Run("show"));
        }
    }
}
