/*
 * Keeps the device's local data in step with the backend, both ways. SyncUserData uploads locally
 * queued comments, trail comments, geofence events and user events, then deletes the rows the
 * server accepted. SyncAllData sends one header request with a per-table date cursor. It then
 * pages each changed table down in blocks of 100, saving progress in LocalSyncEntity rows so an
 * interrupted download resumes at the last primary key. The two methods call each other with flags
 * that stop a loop, and every request shares one cancellation token source, which is replaced when
 * internet access drops. SyncEvent reports progress text and connection state throughout.
 */
using Autofac;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels;
using Zenvador.NormeTia.Core.Models.UserData;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Debug = System.Diagnostics.Debug;
using Device = Xamarin.Forms.Device;

namespace Zenvador.NormeTia.Core.Services
{
    /// <summary>
    /// The Xamarin Preserve attribute with AllMembers keeps the linker from stripping members of
    /// this class from release builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SyncService : ISyncService
    {
        /// <summary>
        /// Resolved from the Autofac container in the constructor and used only to obtain the
        /// location string sent with the sync header; it is null-checked before use.
        /// </summary>
        private ITrailService _trailService;
        /// <summary>
        /// Performs every upload and download post in this class, each receiving the current
        /// cancellation token source.
        /// </summary>
        private RestService _Client;
        /// <summary>
        /// Read at each request rather than captured once, so a request started after a
        /// connectivity loss gets the fresh, uncancelled source.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Persists the user id, the last-sync timestamps and the server's kill-sync flag that this
        /// class reads and writes.
        /// </summary>
        private AppSettingsStore appSettings = new AppSettingsStore();
        public SyncService()
        {
            _trailService = IoC.Container.Resolve<ITrailService>();
            // Losing internet access cancels the shared token source, which every upload and
            // download request in this class receives, and a new one serves the later requests.
            Connectivity.ConnectivityChanged += (sender, args) =>
            {
                // Any state other than full internet access, such as no access or local-only
                // access, triggers the cancel.
                if (args.NetworkAccess != NetworkAccess.Internet)
                {
                   
                    cts.Cancel();
                    // A cancelled source stays cancelled, so without this replacement every later
                    // request would start with a token that is already cancelled.
                    cts = new CancellationTokenSource();

                }

            };
            _Client = new RestService();
        }

        /// <summary>
        /// Handlers run synchronously on whatever thread is executing the sync, because the event
        /// is invoked directly from the async methods.
        /// </summary>
        public delegate void SyncEventHandler(object sender, SyncEventArgs e);
        public event SyncEventHandler SyncEvent;

        /// <summary>
        /// Each of the four categories is read, posted and cleared on its own, so a post that
        /// returns false leaves those rows in place for the next call while later categories still
        /// go out. Returns true when at least one batch was accepted. The getLocation argument is
        /// not read here.
        /// </summary>
        public async Task<bool> SyncUserData (bool getLocation = true)
        {
            bool hasData = false;
            try
            {
                // Only rows whose processed status is false are picked up, so rows already handed
                // off are not sent again.
                List<UserCommentEntity> data = await AppService.UserDatabase.GetAllUserCommentEntityByProcessedStatusAsync(false);
                if (data != null && data.Count > 0)
                {
                    var userCommentDataToSend = new SyncUserCommentData();
                    userCommentDataToSend.SyncData = data;
                    // All unprocessed comments go in a single request, unlike the event tables
                    // below, which are sent in chunks.
                    if (await _Client.PostUserCommentData(userCommentDataToSend, cts))
                    {
                        foreach (var row in data)
                        {
                            row.Processsed = true;
                            row.Status = "Uploaded";
                            // A row is removed locally only after the server accepted the whole
                            // batch it belonged to; on a false result nothing in the batch is
                            // touched.
                            await AppService.UserDatabase.DeleteUserCommentEntityAsync(row);
                        }
                        hasData = true;
                    }
                }

                List<TrailUserCommentEntity> trailComments = await AppService.UserDatabase.GetAllTrailUserCommentEntityByProcessedStatusAsync(false);
                if (trailComments != null && trailComments.Count > 0)
                {
                    var trailuserCommentDataToSend = new SyncTrailUserCommentData();
                    trailuserCommentDataToSend.SyncData = trailComments;
                    if (await _Client.PostTrailUserCommentData(trailuserCommentDataToSend, cts))
                    {
                        foreach (var row in trailComments)
                        {
                            row.Processsed = true;
                            row.Status = "Uploaded";
                            await AppService.UserDatabase.DeleteTrailUserCommentEntityAsync(row);
                        }
                        hasData = true;
                    }
                }

                List<UserGeofenceEventEntity> geofenceEvents = await AppService.UserDatabase.GetAllUserGeofenceEventEntityByProcessedStatusAsync(false);
                if (geofenceEvents != null && geofenceEvents.Count > 0)
                {
                    // Geofence events are posted 25 at a time; with 60 pending rows this gives
                    // batches of 25, 25 and 10, and a failed batch does not stop the ones after
                    // it.
                    IEnumerable<List<UserGeofenceEventEntity>> lstRows = splitList(geofenceEvents.ToList(), 25);
                    foreach (var chunkRow in lstRows)
                    {
                        var dataToSend = new SyncUserGeofenceEventData();
                        dataToSend.SyncData = chunkRow;
                        if (await _Client.PostUserGeofenceEventData(dataToSend, cts))
                        {
                            foreach (var row in chunkRow)
                            {
                                row.Processsed = true;
                                row.Status = "Uploaded";
                                await AppService.UserDatabase.DeleteUserGeofenceEventEntityAsync(row);
                            }
                            // One accepted chunk is enough to report data, even if other chunks
                            // failed.
                            hasData = true;
                        }
                    }
                }

                List<UserEventEntity> userEvents = await AppService.UserDatabase.GetAllUserEventEntityByProcessedStatusAsync(false);
                if (userEvents != null && userEvents.Count > 0)
                {
                    // Same chunking as the geofence events: 25 rows per post, each chunk deleted
                    // only when its own post succeeds.
                    IEnumerable<List<UserEventEntity>> lstRows = splitList(userEvents.ToList(), 25);
                    foreach (var chunkRow in lstRows)
                    {
                        var dataToSend = new SyncUserEventData();
                        dataToSend.SyncData = chunkRow;
                        if (await _Client.PostUserEventData(dataToSend, cts))
                        {
                            foreach (var row in chunkRow)
                            {
                                row.Processsed = true;
                                row.Status = "Uploaded";
                                await AppService.UserDatabase.DeleteUserEventEntityAsync(row);
                            }
                            hasData = true;
                        }
                    }
                }

                // Stamped whether or not anything was sent, but skipped when an exception is
                // thrown above.
                appSettings.U_LastUserDataSynced = DateTime.UtcNow;
                // Pulls back only the trail-comment table; passing false for syncUserData stops
                // SyncAllData from calling this method again, so the two do not recurse.
                if (hasData)
                    await SyncAllData(false, true, true);
            }
            catch (Exception ex)
            {
                // The error is logged to App Center and then rethrown, so the caller still sees
                // the failure and any categories after the failing step are left for a later call.
                Crashes.TrackError(ex);
                throw;

            }
            return hasData;
        }

        /// <summary>
        /// Lazy iterator that cuts a list into consecutive ranges of at most nSize items; for 60
        /// items and nSize 25 it yields GetRange(0,25), GetRange(25,25) and GetRange(50,10). An
        /// empty list yields nothing.
        /// </summary>
        public static IEnumerable<List<T>> splitList<T>(List<T> items, int nSize = 30)
        {
            for (int i = 0; i < items.Count; i += nSize)
            {
                // Math.Min trims the last range to the items that remain, so GetRange never reads
                // past the end.
                yield return items.GetRange(i, Math.Min(nSize, items.Count - i));
            }
        }

        /// <summary>
        /// Downloads server changes table by table and, when syncUserData is true, uploads user
        /// data afterwards. Every exception is caught and reported through SyncEvent instead of
        /// being thrown. The return value is true when the server reported changes for at least one
        /// table, even if a later step failed.
        /// </summary>
        public async Task<bool> SyncAllData(bool syncUserData = true,bool syncOnlyUserData = false, bool getLocation = true)
        {
            var foundData = false;
            try
            {
                if (SyncEvent != null)
                {
                    // This first event reads connectivity straight from Xamarin.Essentials, while
                    // the later events use ConnectionService.
                    SyncEvent(this, new SyncEventArgs("Downloading Updates", IsConnected: ((Connectivity.NetworkAccess == NetworkAccess.Internet)), Connectivity.ConnectionProfiles));
                }
                String[] Tables;

                // The comments-only mode used by SyncUserData requests just the trail-comment
                // table; otherwise all eleven tables are requested.
                if(syncOnlyUserData)
                    Tables = new String[] { "TrailUserCommentEntity" };
                else
                    Tables = new String[] {  "POITypeEntity", "POIEntity", "TrackEntity", "DownloadEntity", "TileServiceEntity", "TrackStatusEntity", "EnhancedTrackStatusEntity", "GeofenceEntity", "DocHutEntity", "DocCampsiteEntity", "TrailUserCommentEntity" };



                //GET CURRENT RECORDS FROM SQLITE
                List<LocalSyncEntity> syncTables = await AppService.Database.GetAllLocalSyncEntityAsync();

                //BUILD THE REQUEST TO POST TO THE SERVER
                SyncReqestHeader Request = new SyncReqestHeader();
                // In the header, CurrentVersion ends as "6.0" because the later assignment
                // replaces the installed version read from VersionTracking.
                Request.MapVersion = 4;
                Request.CurrentVersion = VersionTracking.CurrentVersion;
                Request.AppVersion = 6.0;
                Request.CurrentVersion = "6.0";
                Request.U_Id = appSettings.U_ID;

                // The platform enum name is sent as text.
                Request.DevicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString();

                if (_trailService != null)
                {
                    // The getLocation flag is passed through to the trail service, which builds
                    // the location string.
                    Request.L_Loc = await _trailService.GetLocString(getLocation);
                }

                // This timestamp becomes the upper bound of each table's download window and, once
                // a table finishes, its new LastRequestDate.
                Request.SyncRequestDate = DateTime.UtcNow;
                foreach (String table in Tables)
                {
                    // A table with no stored sync row gets the ten-years-back window below;
                    // otherwise the stored first and last request dates are sent.
                    var syncRecord = syncTables.Where(s => s.TableName == table).FirstOrDefault();
                    SyncRequestTable r;
                    if (syncRecord == null)
                    {
                        // A table that has never synced asks for everything changed in the last
                        // ten years.
                        r = new SyncRequestTable
                        {
                            FirstRequestDate = DateTime.UtcNow.AddYears(-10),
                            LastRequestDate = DateTime.UtcNow.AddYears(-10),
                            TableName = table
                        };
                    }
                    else
                    {
                        r = new SyncRequestTable
                        {
                            FirstRequestDate = syncRecord.FirstRequestDate,
                            LastRequestDate = syncRecord.LastRequestDate,
                            TableName = table
                        };
                    }
                    // Request.SyncRequestTables is relied on later to look up each table's
                    // LastRequestDate when splitting downloaded rows.
                    Request.SyncRequestTables.Add(r);
                }

                //UPLOAD DATA
                SyncReqestHeaderResponse headerResponse = await _Client.PostSyncReqest(Request, cts);


                // A null header response also clears the kill flag, because only an explicit true
                // sets it.
                if (headerResponse?.KillSyncs == true)
                {
                    appSettings.S_KillSyncs = true;
                }
                else
                {
                    appSettings.S_KillSyncs = false;
                }
                
                // These lists live outside the table loop and are replaced by each page's
                // deserialized data for the matching table.
                List<LocalPOIEntity> recordsLocalPOIEntity = new List<LocalPOIEntity>();
                List<LocalPOITypeEntity> recordsLocalPOITypeEntity = new List<LocalPOITypeEntity>();
                List<LocalTrackEntity> recordsLocalTrackEntity = new List<LocalTrackEntity>();
                List<LocalDownloadEntity> recordsLocalDownloadEntity = new List<LocalDownloadEntity>();
                List<LocalTileServiceEntity> recordsLocalTileServiceEntity = new List<LocalTileServiceEntity>();
                List<LocalTrackStatusEntity> recordsTrackStatusEntity = new List<LocalTrackStatusEntity>();
                List<LocalEnhancedTrackStatusEntity> recordsEnhancedTrackStatusEntity = new List<LocalEnhancedTrackStatusEntity>();
                List<LocalGeofenceEntity> recordsGeofenceEntity = new List<LocalGeofenceEntity>();
                List<LocalDocHutEntity> recordsDocHutEntity = new List<LocalDocHutEntity>();
                List<LocalDocCampsiteEntity> recordsDocCampsiteEntity = new List<LocalDocCampsiteEntity>();
                List<LocalTrailUserCommentEntity> recordsTrailUserCommentEntity = new List<LocalTrailUserCommentEntity>();

                // With no header response no table is downloaded, but the timestamp stamping,
                // user-data upload, done event and U_LastSynced update below still run.
                if (headerResponse != null)
                {
                    //Lets only interrogate tables that we have data for, hence the the where ChangeCount > 0.0
                    foreach (SyncReqestHeaderResponseTable h in headerResponse.SyncReqestHeaderResponseTables.Where(r=> r.ChangeCount > 0))
                    {
                        // Set as soon as the server lists a changed table, before any of its pages
                        // are fetched.
                        foundData = true;
                        int totalTableRecordsDownloaded = 0;
                        String tableMessage;
                        switch (h.TableName)
                        {
                            case "POIEntity":
                                tableMessage = "KM and Campsite Markers ";
                                break;
                            case "POITypeEntity":
                                tableMessage = "POI Info ";
                                break;
                            case "TrackEntity":
                                tableMessage = "Track Info";
                                break;
                            case "DownloadEntity":
                                tableMessage = "Trail Notes";
                                break;
                            case "TileServiceEntity":
                                tableMessage = "Map Info";
                                break;
                            case "TrackStatusEntity":
                                tableMessage = "Track Status Info";
                                break;
                            case "EnhancedTrackStatusEntity":
                                tableMessage = "Enhanced Track Status Info";
                                break;
                            case "GeofenceEntity":
                                tableMessage = "Geo Info";
                                break;
                            case "DocHutEntity":
                                tableMessage = "DOC Hut Info";
                                break;
                            case "DocCampsiteEntity":
                                tableMessage = "Doc Campsite Info";
                                break;
                            case "TrailUserCommentEntity":
                                tableMessage = "Comments Data";
                                break;
                            default:
                                tableMessage = h.TableName;
                                break;
                        }
                        // totalTableRecordsDownloaded is still 0 here, so this starting message
                        // always shows 0%.
                        var startMessage = $"Downloading {tableMessage} {(totalTableRecordsDownloaded / h.ChangeCount) * 100}%  ";

                        if (SyncEvent != null)
                        {
                            SyncEvent(this, new SyncEventArgs(startMessage, IsConnected: ConnectionService.IsConnected(), ConnectionService.GetConnectionTypes()));
                        }
                        // SingleOrDefault throws if two stored sync rows share a table name; that
                        // exception ends up in the catch at the bottom.
                        var syncRecord = syncTables.Where(r => r.TableName == h.TableName).SingleOrDefault();
                        if (syncRecord == null)
                        {
                            // A first download gets a window from 1 Jan 2000 to this request's
                            // date, starts at primary key 0, and is saved at once so progress can
                            // be written to it page by page.
                            syncRecord = new LocalSyncEntity();
                            syncRecord.CurrentFirstRequestDate = new DateTime(2000, 1, 1);
                            syncRecord.CurrentLastRequestDate = Request.SyncRequestDate;
                            syncRecord.CurrentPkId = 0;
                            syncRecord.TableName = h.TableName;
                            syncRecord.CurrentOutstandingRecords = h.ChangeCount;
                            await AppService.Database.SaveLocalSyncEntityAsync(syncRecord, false);

                        }
                        else
                        {
                            // An existing row's window starts at its last completed sync date.
                            // CurrentPkId is left as stored, so a download cut off mid-table
                            // resumes after the last saved key instead of starting over.
                            syncRecord.IsRequesting = true;
                            syncRecord.CurrentFirstRequestDate = syncRecord.LastRequestDate;
                            syncRecord.CurrentLastRequestDate = Request.SyncRequestDate;
                            syncRecord.TableName = h.TableName;
                            syncRecord.CurrentOutstandingRecords = h.ChangeCount;
                        }

                        //Process the downloads for the table in pages

                        Boolean IsGettingData = true;


                        // Pages are selected by primary key above MinPkId, within the update-date
                        // window, 100 rows at a time.
                        SyncReqestData SyncReqestDataRequest = new SyncReqestData
                        {
                            MinPkId = syncRecord.CurrentPkId,

                            MaxUpdateAtDate = syncRecord.CurrentLastRequestDate,
                            MinUpdateAtDate = syncRecord.CurrentFirstRequestDate,
                            PageSize = 100,
                            TableName = syncRecord.TableName
                        };
                        // Unlike the header, these page requests end up carrying the installed
                        // version from VersionTracking, since that assignment comes last.
                        SyncReqestDataRequest.MapVersion = 4;
                        SyncReqestDataRequest.CurrentVersion = "6.0";
                        SyncReqestDataRequest.AppVersion = 6.0;
                        SyncReqestDataRequest.CurrentVersion = VersionTracking.CurrentVersion;
                        while (IsGettingData)
                        {
                            //Post our request to the server
                            SyncReqestDataResponse response = await _Client.PostSyncData(SyncReqestDataRequest, cts);
                            // The response's own table name selects which typed list receives the
                            // JSON page.
                            switch (response.TableName)
                            {
                                case "DownloadEntity":
                                    recordsLocalDownloadEntity = JsonConvert.DeserializeObject<List<LocalDownloadEntity>>(response.Data);
                                    break;
                                case "POIEntity":
                                    recordsLocalPOIEntity = JsonConvert.DeserializeObject<List<LocalPOIEntity>>(response.Data);
                                    break;
                                case "POITypeEntity":
                                    recordsLocalPOITypeEntity = JsonConvert.DeserializeObject<List<LocalPOITypeEntity>>(response.Data);
                                    break;
                                case "TileServiceEntity":
                                    recordsLocalTileServiceEntity = JsonConvert.DeserializeObject<List<LocalTileServiceEntity>>(response.Data);
                                    break;
                                case "TrackEntity":
                                    recordsLocalTrackEntity = JsonConvert.DeserializeObject<List<LocalTrackEntity>>(response.Data);
                                    break;
                                case "TrackStatusEntity":
                                    recordsTrackStatusEntity = JsonConvert.DeserializeObject<List<LocalTrackStatusEntity>>(response.Data);
                                    break;
                                case "EnhancedTrackStatusEntity":
                                    recordsEnhancedTrackStatusEntity = JsonConvert.DeserializeObject<List<LocalEnhancedTrackStatusEntity>>(response.Data);
                                    break;
                                case "GeofenceEntity":
                                    recordsGeofenceEntity = JsonConvert.DeserializeObject<List<LocalGeofenceEntity>>(response.Data);
                                    break;
                                case "DocHutEntity":
                                    recordsDocHutEntity = JsonConvert.DeserializeObject<List<LocalDocHutEntity>>(response.Data);
                                    break;
                                case "DocCampsiteEntity":
                                    recordsDocCampsiteEntity = JsonConvert.DeserializeObject<List<LocalDocCampsiteEntity>>(response.Data);
                                    break;
                                case "TrailUserCommentEntity":
                                    recordsTrailUserCommentEntity = JsonConvert.DeserializeObject<List<LocalTrailUserCommentEntity>>(response.Data);
                                    break;
                            }
                            int maxPkId = 0;
                            int iRecordsRetrieved = 0;
                            // Single throws if the server answers with a table name that was not
                            // in the request, which aborts the whole sync through the catch below.
                            DateTimeOffset lastRequestDate = Request.SyncRequestTables.Where(tr => tr.TableName == response.TableName).Single().LastRequestDate;
                            switch (response.TableName)
                            {
                                case "DownloadEntity":
                                    // Rows created on or before the table's previous sync point
                                    // are saved one at a time; rows created after it are handed to
                                    // the bulk save below.
                                    foreach (var rdd in recordsLocalDownloadEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalDownloadEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalDownloadEntityBulkAsync(recordsLocalDownloadEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsLocalDownloadEntity.Count();
                                    // Casting to int? lets Max return null on an empty page
                                    // instead of throwing, so an empty page gives 0.
                                    maxPkId = recordsLocalDownloadEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "POIEntity":
                                    foreach (var rdd in recordsLocalPOIEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SavePOIEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SavePOIEntityBuldAsync(recordsLocalPOIEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsLocalPOIEntity.Count();
                                    maxPkId = recordsLocalPOIEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "POITypeEntity":
                                    foreach (var rdd in recordsLocalPOITypeEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SavePOITypeEntityAsync(rdd, false);
                                    }
                                    // Only POI types created since the last sync point are marked
                                    // active before the bulk save; older ones keep the Active
                                    // value the server sent.
                                    foreach (var rdd in recordsLocalPOITypeEntity.Where(r => r.CreatedAt > lastRequestDate))
                                    {
                                        rdd.Active = true;
                                    }
                                    await AppService.Database.SavePOITypeEntityBulkAsync(recordsLocalPOITypeEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(),false);
                                    iRecordsRetrieved = recordsLocalPOITypeEntity.Count();
                                    maxPkId = recordsLocalPOITypeEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "TileServiceEntity":
                                    foreach (var rdd in recordsLocalTileServiceEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalTileServiceEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalTileServiceEntityBulkAsync(recordsLocalTileServiceEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsLocalTileServiceEntity.Count();
                                    maxPkId = recordsLocalTileServiceEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "TrackEntity":
                                    foreach (var rdd in recordsLocalTrackEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalTrackEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalTrackEntityBulkAsync(recordsLocalTrackEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsLocalTrackEntity.Count();
                                    maxPkId = recordsLocalTrackEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;

                                case "TrackStatusEntity":
                                    foreach (var rdd in recordsTrackStatusEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalTrackStatusEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalTrackStatusEntityBulkAsync(recordsTrackStatusEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsTrackStatusEntity.Count();
                                    maxPkId = recordsTrackStatusEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "EnhancedTrackStatusEntity":
                                    foreach (var rdd in recordsEnhancedTrackStatusEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalEnhancedTrackStatusEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalEnhancedTrackStatusEntityBulkAsync(recordsEnhancedTrackStatusEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsEnhancedTrackStatusEntity.Count();
                                    maxPkId = recordsEnhancedTrackStatusEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "GeofenceEntity":
                                    foreach (var rdd in recordsGeofenceEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalGeofenceEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalGeofenceEntityBulkAsync(recordsGeofenceEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsGeofenceEntity.Count();
                                    maxPkId = recordsGeofenceEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "DocHutEntity":
                                    foreach (var rdd in recordsDocHutEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalDocHutEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalDocHutEntityBulkAsync(recordsDocHutEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsDocHutEntity.Count();
                                    maxPkId = recordsDocHutEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "DocCampsiteEntity":
                                    foreach (var rdd in recordsDocCampsiteEntity.Where(r => r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalDocCampsiteEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalDocCampsiteEntityBulkAsync(recordsDocCampsiteEntity.Where(r => r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsDocCampsiteEntity.Count();
                                    maxPkId = recordsDocCampsiteEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                                case "TrailUserCommentEntity":
                                    // CreatedAt is cast so it can be compared with the
                                    // DateTimeOffset boundary taken from the request.
                                    foreach (var rdd in recordsTrailUserCommentEntity.Where(r => (DateTimeOffset)r.CreatedAt <= lastRequestDate))
                                    {
                                        await AppService.Database.SaveLocalTrailUserCommentEntityAsync(rdd, false);
                                    }
                                    await AppService.Database.SaveLocalTrailUserCommentEntityBulkAsync(recordsTrailUserCommentEntity.Where(r => (DateTimeOffset)r.CreatedAt > lastRequestDate).ToList(), false);
                                    iRecordsRetrieved = recordsTrailUserCommentEntity.Count();
                                    maxPkId = recordsTrailUserCommentEntity.Max(r => (int?)r.PkId) ?? 0;
                                    break;
                            }
                            //next request for same table has set pkId
                            totalTableRecordsDownloaded = totalTableRecordsDownloaded + iRecordsRetrieved;
                            // The next page starts after the highest key seen, assuming the server
                            // returns keys in ascending order within the window.
                            SyncReqestDataRequest.MinPkId = maxPkId;
                            // A page shorter than the page size marks the end of the table. With
                            // 250 changes, pages of 100 and 100 continue, and the final 50 end the
                            // loop. If the table had exactly 200, a third, empty page ends it.
                            if (iRecordsRetrieved < 100)
                            {
                                // Clearing the working window and key while moving LastRequestDate
                                // to this request's date means the next sync asks only for changes
                                // after now.
                                syncRecord.CurrentFirstRequestDate = DateTimeOffset.MinValue;
                                syncRecord.CurrentLastRequestDate = DateTimeOffset.MinValue;
                                syncRecord.CurrentOutstandingRecords = 0;
                                syncRecord.CurrentPkId = 0;
                                syncRecord.LastRequestDate = Request.SyncRequestDate;
                                await AppService.Database.SaveLocalSyncEntityAsync(syncRecord, false);
                                IsGettingData = false;
                            }
                            else
                            {
                                // Saving the reduced outstanding count and the last key after
                                // every full page is what lets an interrupted run resume. For 250
                                // changes, 150 are outstanding after page one and 50 after page
                                // two.
                                syncRecord.CurrentOutstandingRecords = syncRecord.CurrentOutstandingRecords - iRecordsRetrieved;
                                syncRecord.CurrentPkId = maxPkId;
                                await AppService.Database.SaveLocalSyncEntityAsync(syncRecord, false);
                            }
                            // Done in double arithmetic so the percentage is not truncated to
                            // zero; 100 of 250 shows 40% and 200 of 250 shows 80%.
                            var message = $"Downloading {tableMessage} {(int)(((double)totalTableRecordsDownloaded / (double)h.ChangeCount) * 100)}%  ";

                            if (SyncEvent != null)
                            {
                                SyncEvent(this, new SyncEventArgs(message, IsConnected: ConnectionService.IsConnected(), ConnectionService.GetConnectionTypes()));
                            }
                        }
                    }
                }


                //this is last so it contains the current date ie so if we have hit 90 of 100 records downloaded then on a resume we will start where we left off
                syncTables = await AppService.Database.GetAllLocalSyncEntityAsync();

                // The rows are reloaded because new rows were saved during the loop, and each one
                // belonging to a requested table gets this run's completion time.
                foreach (var item in syncTables)
                {
                    if (Tables.Contains(item.TableName))
                    {
                        // This looks up the same row as item by table name, so a duplicate table
                        // name would throw here.
                        var i = syncTables.Where(r => r.TableName == item.TableName).SingleOrDefault();
                        i.LastUpdatedAt = DateTime.UtcNow;
                        await AppService.Database.UpdateLocalSyncEntityAsync(i, false);
                    }

                }

                // The upload runs only after downloads finish, and the call blocks until it
                // completes. An exception from SyncUserData reaches the catch below wrapped in an
                // AggregateException, so U_LastSynced is not updated.
                if(syncUserData)
                    Task.Run(async () => await SyncUserData(true)).Wait();

                if (SyncEvent != null)
                {
                    SyncEvent(this, new SyncEventArgs("Done Downloading Data...", IsConnected: ConnectionService.IsConnected(), ConnectionService.GetConnectionTypes()));
                }
                // Recorded only when every step above completed without an exception.
                appSettings.U_LastSynced = DateTime.UtcNow;

            }
            catch (Exception ex)
            {
                if (SyncEvent != null)
                {
                    // The failure is reported to listeners with the error flag and exception
                    // message and is not rethrown, so the caller learns of it only through the
                    // event.
                    SyncEvent(this, new SyncEventArgs("Error...", IsConnected: ConnectionService.IsConnected(), ConnectionService.GetConnectionTypes(), true, ex.Message));
                }
            }
            // Reflects only whether the server listed changed tables, not whether their pages were
            // saved.
            return foundData;
        }
        

    }
}
