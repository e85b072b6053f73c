/*
 * Checks the app's core helpers and local stores one behaviour at a time. The polyline decoder,
 * distance, relative-time and list-splitting helpers are called directly on fixed inputs. The
 * store tests each open their own database file from TempDb, so no test sees another's rows. Each
 * store test saves entities, reads them back through its filtered queries, and deletes them,
 * asserting row counts and keys along the way.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.Services;

namespace NormeTia.Tests
{
    public class CoreRulesTests
    {
        // Google's documented example path (38.5,-120.2), (40.7,-120.95), (43.252,-126.453), with an
        // elevation added to each point: 0 m, 12.34 m, -5.5 m. Encoded by hand: after each point's
        // lat/lng chunks comes its elevation delta in centimetres, "?" = 0, "clA" = +1234,
        // "nnB" = -1784.
        const string ThreeDPath = "_p~iF~ps|U?_ulLnnqCclA_mqNvxq`@nnB";

        /// <summary>
        /// Builds a new path under the temp folder for each call, with a GUID in "N" form (32 hex
        /// digits, no dashes). Every store therefore starts empty, and tests can run in any order.
        /// </summary>
        static string TempDb() => Path.Combine(Path.GetTempPath(), "normetia-core-" + Guid.NewGuid().ToString("N") + ".db3");

        [Fact]
        public void Decode_ReadsLatLngAndElevation()
        {
            // Each decoded point carries Lat, Lng and Elevation, taken from the three chunks per
            // point described above.
            var path = GoogleMapsPolylineConverter.Decode(ThreeDPath);

            Assert.Equal(3, path.Count);
            // Values are rounded to 5 places because the encoding stores degrees in steps of 1e-5.
            // Unrounded doubles would miss the exact expected values.
            Assert.Equal(new[] { 38.5, 40.7, 43.252 }, path.Select(p => Math.Round(p.Lat, 5)));
            Assert.Equal(new[] { -120.2, -120.95, -126.453 }, path.Select(p => Math.Round(p.Lng, 5)));
            // Elevation is stored in whole centimetres, so 2 decimal places recover the metres
            // exactly: 1234 cm is 12.34 m.
            Assert.Equal(new[] { 0, 12.34, -5.5 }, path.Select(p => Math.Round(p.Elevation, 2)));
            // An empty input string yields an empty list and does not throw.
            Assert.Empty(GoogleMapsPolylineConverter.Decode(""));
        }

        [Fact]
        public void DecodePolyline_BuildsClickableTaggedLineWithElevation()
        {
            object clickedBy = null;
            // Arguments after the path are the tap handler, tag 2519, stroke colour Red, width 6,
            // a flag left false, and the original colour Blue. The handler keeps its sender so the
            // test can see who raised the tap.
            var line = GoogleMapsPolylineConverter.DecodePolyline(ThreeDPath, (s, e) => clickedBy = s, 2519,
                Xamarin.Forms.Color.Red, 6, false, Xamarin.Forms.Color.Blue);

            Assert.Equal(3, line.Positions.Count);
            Assert.Equal(12.34, Math.Round(line.Positions[1].Elevation, 2));
            Assert.Equal(-126.453, Math.Round(line.Positions[2].Longitude, 5));
            // The tag is compared through ToString and int.Parse, so the check passes whether the
            // tag is stored as an int or as text.
            Assert.Equal(2519, int.Parse(line.Tag.ToString()));
            Assert.True(line.IsClickable);
            Assert.Equal(Xamarin.Forms.Color.Red, line.StrokeColor);
            Assert.Equal(Xamarin.Forms.Color.Blue, line.StrokeColorOriginal);
            Assert.Equal(6f, line.StrokeWidth);
            // SendTap raises the line's click event. The handler's sender must be the line itself,
            // not some wrapper.
            line.SendTap();
            Assert.Same(line, clickedBy);
        }

        [Fact]
        public void Haversine_GivesKilometres()
        {
            // One degree of latitude on a 6371 km sphere.
            Assert.Equal(111.19, Haversine.Calculate(-41, 174, -42, 174), 2);
            // Wellington to Auckland, about 494 km as the crow flies.
            Assert.InRange(Haversine.Calculate(-41.2865, 174.7762, -36.8485, 174.7633), 490, 500);
            // Identical points give exactly 0, with no rounding left over.
            Assert.Equal(0, Haversine.Calculate(-41, 174, -41, 174));
        }

        [Fact]
        public void TimeAgo_CountsBackFromNow()
        {
            // These use local DateTime.Now, matching what TimeAgo is compared against. Ten seconds
            // still reads as "just now".
            Assert.Equal("just now", DateTime.Now.AddSeconds(-10).TimeAgo());
            Assert.Equal("5 minutes ago", DateTime.Now.AddMinutes(-5).AddSeconds(-2).TimeAgo());
            // 61 minutes gives "1 hour ago", so the leftover minute is dropped. The same holds for
            // the 3 days plus 1 minute below.
            Assert.Equal("1 hour ago", DateTime.Now.AddMinutes(-61).TimeAgo());
            Assert.Equal("3 days ago", DateTime.Now.AddDays(-3).AddMinutes(-1).TimeAgo());
        }

        [Fact]
        public void SplitList_GivesConsecutiveChunks()
        {
            // Sixty items in chunks of 25 give full chunks first and the remainder last: 25, 25,
            // 10. Concatenating them gives back the original order.
            var chunks = SyncService.splitList(Enumerable.Range(1, 60).ToList(), 25).ToList();

            Assert.Equal(new[] { 25, 25, 10 }, chunks.Select(c => c.Count));
            Assert.Equal(Enumerable.Range(1, 60), chunks.SelectMany(c => c));
            // An empty list yields no chunks at all, not a single empty chunk.
            Assert.Empty(SyncService.splitList(new System.Collections.Generic.List<int>(), 25));
        }

        [Fact]
        public async Task UserDataStore_SavesQueriesByProcessedAndDeletes()
        {
            var store = new UserDataStore(TempDb());

            var pending = new UserCommentEntity { CommentMessage = "Bridge out at km 120", CreatedAt = DateTime.UtcNow };
            var done = new UserCommentEntity { CommentMessage = "old", Processsed = true, CreatedAt = DateTime.UtcNow };
            // The save returns 1, the count of rows written, and sets PkId on the passed object.
            Assert.Equal(1, await store.SaveUserCommentEntityAsync(pending, true));
            await store.SaveUserCommentEntityAsync(done, true);
            Assert.NotNull(pending.PkId);
            // Two inserts get different keys, so new rows never overwrite each other.
            Assert.NotEqual(pending.PkId, done.PkId);

            // Only the row saved with Processsed left false comes back. The done row stays, as the
            // query for true confirms.
            var unprocessed = await store.GetAllUserCommentEntityByProcessedStatusAsync(false);
            Assert.Equal("Bridge out at km 120", Assert.Single(unprocessed).CommentMessage);
            await store.DeleteUserCommentEntityAsync(unprocessed[0]);
            Assert.Empty(await store.GetAllUserCommentEntityByProcessedStatusAsync(false));
            Assert.Single(await store.GetAllUserCommentEntityByProcessedStatusAsync(true));

            await store.SaveUserEventEntityAsync(new UserEventEntity { EventType = "TaRegistration" }, true);
            await store.SaveUserEventEntityAsync(new UserEventEntity { EventType = "Start" }, true);
            var events = await store.GetAllUserEventEntityByProcessedStatusAsync(false);
            Assert.Equal(2, events.Count);
            foreach (var e in events)
                await store.DeleteUserEventEntityAsync(e);
            Assert.Empty(await store.GetAllUserEventEntityByProcessedStatusAsync(false));

            await store.SaveTrailUserCommentEntityAsync(new TrailUserCommentEntity { EntityType = Constants.EntityType.Hut, EntityId = 7, CommentMessage = "hut" }, true);
            await store.SaveTrailUserCommentEntityAsync(new TrailUserCommentEntity { EntityType = Constants.EntityType.Campsite, EntityId = 7, CommentMessage = "camp" }, true);
            await store.SaveTrailUserCommentEntityAsync(new TrailUserCommentEntity { EntityType = Constants.EntityType.Hut, EntityId = 8, CommentMessage = "other hut" }, true);
            // The query filters on both EntityType and EntityId. Campsite 7 and hut 8 are left out
            // even though each matches one of the two.
            var forHut = await store.GetAllTrailUserCommentEntityForCommentControlAsync(Constants.EntityType.Hut, 7);
            Assert.Equal("hut", Assert.Single(forHut).CommentMessage);
            // New trail comments count as unprocessed, since Processsed was never set.
            Assert.Equal(3, (await store.GetAllTrailUserCommentEntityByProcessedStatusAsync(false)).Count);
        }

        [Fact]
        public async Task UserDataStore_DownloadStatusIsKeyedByFileId()
        {
            var store = new UserDataStore(TempDb());

            // The file size is 3,000,000,000 bytes, beyond int range, so the long fields must keep
            // it.
            await store.SaveDownloadStatusEntityAsync(new DownloadStatusEntity { PkId = 5, Status = "Downloading", PercentDownload = 0.2, FileSize = 3_000_000_000L }, true);
            // Saving again with the same PkId 5 and the flag false replaces the first row rather
            // than adding one. The single row read back holds the newer Status and
            // DownloadedLength.
            await store.SaveDownloadStatusEntityAsync(new DownloadStatusEntity { PkId = 5, Status = "Paused", PercentDownload = 0.5, DownloadedLength = 1_500_000_000L }, false);

            var row = Assert.Single(await store.GetAllDownloadStatusEntityAsync());
            Assert.Equal("Paused", row.Status);
            Assert.Equal(1_500_000_000L, row.DownloadedLength);
            // Looking up a missing key returns null instead of throwing.
            Assert.Null(await store.GetDownloadStatusEntityByIdAsync(6));
            await store.DeleteDownloadStatusEntityAsync(row);
            Assert.Null(await store.GetDownloadStatusEntityByIdAsync(5));
        }

        [Fact]
        public async Task LocalSyncEntity_NewRowsGetTheirOwnKeys()
        {
            var db = new LocalDataStore(TempDb());

            var poi = new LocalSyncEntity { TableName = "POIEntity", CurrentOutstandingRecords = 250 };
            var track = new LocalSyncEntity { TableName = "TrackEntity", CurrentOutstandingRecords = 3 };
            await db.SaveLocalSyncEntityAsync(poi, false);
            await db.SaveLocalSyncEntityAsync(track, false);

            // Saving with the flag false still assigns distinct keys to new rows.
            Assert.NotNull(poi.PkId);
            Assert.NotEqual(poi.PkId, track.PkId);
            var last = DateTimeOffset.UtcNow;
            poi.LastRequestDate = last;
            poi.CurrentOutstandingRecords = 0;
            // Saving a keyed row again updates it in place, leaving two rows in total, not three.
            await db.SaveLocalSyncEntityAsync(poi, false);
            track.LastUpdatedAt = last;
            // The update returns 1, the count of rows changed.
            Assert.Equal(1, await db.UpdateLocalSyncEntityAsync(track, false));

            var all = await db.GetAllLocalSyncEntityAsync();
            Assert.Equal(2, all.Count);
            var savedPoi = Assert.Single(await db.GeLocalSyncEntityByTableNameAsync("POIEntity"));
            Assert.Equal(0, savedPoi.CurrentOutstandingRecords);
            // UtcTicks are compared, so the stored date must round-trip to the full tick.
            Assert.Equal(last.UtcTicks, savedPoi.LastRequestDate.UtcTicks);
            Assert.Equal(3, Assert.Single(await db.GeLocalSyncEntityByTableNameAsync("TrackEntity")).CurrentOutstandingRecords);
        }

        [Fact]
        public async Task LocalDataStore_DeleteByDateRemovesOnlyLaterRows()
        {
            var db = new LocalDataStore(TempDb());
            // The cut is in UTC. Each table gets one row a day before it (PkId 1) and one a day
            // after (PkId 2).
            var cut = new DateTime(2023, 6, 1, 0, 0, 0, DateTimeKind.Utc);

            await db.SaveLocalTrackEntityAsync(new LocalTrackEntity { PkId = 1, CreatedAt = cut.AddDays(-1) });
            await db.SaveLocalTrackEntityAsync(new LocalTrackEntity { PkId = 2, CreatedAt = cut.AddDays(1) });
            await db.SavePOIEntityAsync(new LocalPOIEntity { PkId = 1, CreatedAt = cut.AddDays(-1) });
            await db.SavePOIEntityAsync(new LocalPOIEntity { PkId = 2, CreatedAt = cut.AddDays(1) });
            await db.SaveLocalTrailUserCommentEntityAsync(new LocalTrailUserCommentEntity { PkId = 1, CreatedAt = cut.AddDays(-1) });
            await db.SaveLocalTrailUserCommentEntityAsync(new LocalTrailUserCommentEntity { PkId = 2, CreatedAt = cut.AddDays(1) });

            // Each delete returns 1. Only the row created after the cut is removed, so PkId 1
            // survives in all three tables.
            Assert.Equal(1, await db.DeleteLocalTrackEntityByDateAsync(cut));
            Assert.Equal(1, await db.DeletePOIEntityByDateAsync(cut));
            Assert.Equal(1, await db.DeleteLocalTrailUserCommentEntityByDateAsync(cut));
            Assert.Equal(1, Assert.Single(await db.GetAllLocalTrackEntityAsync()).PkId);
            Assert.Equal(1, Assert.Single(await db.GetAllPOIEntityAsync()).PkId);
            Assert.Equal(1, Assert.Single(await db.GetAllLocalTrailUserCommentEntityAsync()).PkId);
        }
    }
}
