/*
 * Wraps one SQLite database file in typed async reads, writes and deletes, with one group of
 * methods per entity table. The constructor opens the file and makes sure every table exists
 * before it returns, so all other methods assume the schema is already in place. Each method maps
 * onto a single sqlite-net call on the shared async connection: Table queries for reads,
 * InsertOrReplace or InsertAll for writes, Delete by primary key, and raw SQL that removes rows
 * created on or after a date, with the bound value taken from ToTicks. CloseConnectionAsync ends
 * the store's usable life.
 */
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Services
{
    /// <summary>
    /// Holds no state besides its two connections, and every read builds new entity objects from
    /// the file, so no cache sits between callers and the database.
    /// </summary>
    public class LocalDataStore
    {
        /// <summary>
        /// Serves every query and write in the class; the async connection runs each call as a
        /// task, so callers await instead of blocking.
        /// </summary>
        private readonly SQLiteAsyncConnection database;
        /// <summary>
        /// Used only to create the LocalPOITypeEntity table in the constructor and to be closed in
        /// CloseConnectionAsync; no query goes through it.
        /// </summary>
        private readonly SQLiteConnection sqliteConnection;

        /// <summary>
        /// Blocks until every table exists, because each CreateTableAsync is waited on; a failure
        /// surfaces from the constructor, wrapped in an AggregateException by Wait(), rather than
        /// on a later call. sqlite-net's CreateTable creates a missing table and adds missing
        /// columns to an existing one, so reopening an existing file keeps its rows.
        /// </summary>
        public LocalDataStore(string dbPath)
        {
            // Both connections use the same path and flags: Create makes the file if it is absent,
            // SharedCache lets them share SQLite's page cache, and storeDateTimeAsTicks writes
            // DateTime columns as integer ticks, which the raw by-date deletes compare against.
            sqliteConnection = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, storeDateTimeAsTicks: true);
            // LocalPOITypeEntity is created again on the async connection below; that second call
            // finds the table present and only adds columns if the mapping has gained some.
            sqliteConnection.CreateTable<LocalPOITypeEntity>();

            database = new SQLiteAsyncConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, storeDateTimeAsTicks: true);
            // Tables are created one at a time in this order; sqlite-net creates no foreign keys,
            // so the order only decides which failure is reported first.
            database.CreateTableAsync<LocalPOITypeEntity>().Wait();
            database.CreateTableAsync<LocalPOIEntity>().Wait();
            database.CreateTableAsync<LocalSyncEntity>().Wait();
            database.CreateTableAsync<LocalTrackEntity>().Wait();
            database.CreateTableAsync<LocalTileServiceEntity>().Wait();
            database.CreateTableAsync<LocalSettingEntity>().Wait();
            database.CreateTableAsync<LocalDownloadEntity>().Wait();
            database.CreateTableAsync<LocalTrackStatusEntity>().Wait();
            database.CreateTableAsync<LocalEnhancedTrackStatusEntity>().Wait();
            database.CreateTableAsync<LocalGeofenceEntity>().Wait();
            database.CreateTableAsync<DownloadStatusEntity>().Wait();
            database.CreateTableAsync<LocalDocHutEntity>().Wait();
            database.CreateTableAsync<LocalDocCampsiteEntity>().Wait();
            database.CreateTableAsync<LocalTrailUserCommentEntity>().Wait();
        }

        /// <summary>
        /// Closes both connections, and the store can't be used once it is closed.
        /// </summary>
        public async Task CloseConnectionAsync()
        {
            // The async connection closes first, then the synchronous one, so neither connection
            // is left holding the file open.
            await database.CloseAsync();
            sqliteConnection.Close();
        }

        /// <summary>
        /// Returns every row with no filter or ordering; an empty table gives an empty list, not
        /// null.
        /// </summary>
        public async Task<List<LocalTrackStatusEntity>> GetAllLocalTrackStatusEntityAsync()
        {
            return await database.Table<LocalTrackStatusEntity>().ToListAsync();
        }

        /// <summary>
        /// Returns the primary key of a track whose TrackOrder equals order, or -1 when none
        /// matches. Example: tracks with TrackOrder 1 and 2 and PkIds 7 and 9 give 9 for order 2
        /// and -1 for order 3. The query has no ORDER BY, so if several tracks share an order,
        /// which one comes back is whichever SQLite reads first.
        /// </summary>
        internal async Task<int> GetTrackIdByOrderNumber(int order)
        {
            LocalTrackEntity track = await database.Table<LocalTrackEntity>().Where(i => i.TrackOrder == order).FirstOrDefaultAsync();

            if (track != null)
            {
                return track.PkId;
            }

            return -1;
        }

        /// <summary>
        /// Returns null when no row has that key, as FirstOrDefaultAsync does for an empty result.
        /// </summary>
        public async Task<LocalTrackStatusEntity> GetLocalTrackStatusEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalTrackStatusEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// INSERT OR REPLACE keyed on the primary key: a row with the same key is removed and the
        /// item is written in its place, otherwise a new row is added. Returns the row count
        /// sqlite-net reports.
        /// </summary>
        public async Task<int> SaveLocalTrackStatusEntityAsync(LocalTrackStatusEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Inserts all items inside one transaction (the true argument), so one failing item, such
        /// as a key that already exists, rolls the whole batch back and throws. Unlike the single
        /// save it never replaces; an empty list inserts nothing and returns 0.
        /// </summary>
        public async Task<int> SaveLocalTrackStatusEntityBulkAsync(List<LocalTrackStatusEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        /// <summary>
        /// Deletes by the item's primary key alone, ignoring its other fields; a key with no row
        /// returns 0.
        /// </summary>
        public async Task<int> DeleteLocalTrackStatusEntityAsync(LocalTrackStatusEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Removes every row created at or after lastSyncDate by comparing stored CreatedAt ticks
        /// with ToTicks(lastSyncDate), and returns how many rows went. Example: a value of 1000
        /// ticks deletes rows with CreatedAt 1000 and 1500 and keeps one at 999. The table name is
        /// written literally, so it must match the table sqlite-net maps the entity to.
        /// </summary>
        public async Task<int> DeleteLocalTrackStatusEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalTrackStatusEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// This group repeats the track status pattern above for LocalEnhancedTrackStatusEntity.
        /// </summary>
        public async Task<List<LocalEnhancedTrackStatusEntity>> GetAllLocalEnhancedTrackStatusEntityAsync()
        {
            return await database.Table<LocalEnhancedTrackStatusEntity>().ToListAsync();
        }

        /// <summary>
        /// Matches on the Order column rather than TrackOrder; returns the PkId of the first
        /// matching status row, or -1 when none matches.
        /// </summary>
        internal async Task<int> GetEnhancedTrackIdByOrderNumber(int order)
        {
            LocalEnhancedTrackStatusEntity TrackStatus = await database.Table<LocalEnhancedTrackStatusEntity>().Where(i => i.Order == order).FirstOrDefaultAsync();

            if (TrackStatus != null)
            {
                return TrackStatus.PkId;
            }

            return -1;
        }

        public async Task<LocalEnhancedTrackStatusEntity> GetLocalEnhancedTrackStatusEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalEnhancedTrackStatusEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Replaces any row with the same primary key, or adds a new one.
        /// </summary>
        public async Task<int> SaveLocalEnhancedTrackStatusEntityAsync(LocalEnhancedTrackStatusEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// One transaction; any key collision throws and undoes the whole batch.
        /// </summary>
        public async Task<int> SaveLocalEnhancedTrackStatusEntityBulkAsync(List<LocalEnhancedTrackStatusEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalEnhancedTrackStatusEntityAsync(LocalEnhancedTrackStatusEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Deletes rows whose CreatedAt is at or after the given time and returns the number
        /// removed.
        /// </summary>
        public async Task<int> DeleteLocalEnhancedTrackStatusEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalEnhancedTrackStatusEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// The geofence group follows the same read, replace, batch-insert, delete and by-date
        /// pattern.
        /// </summary>
        public async Task<List<LocalGeofenceEntity>> GetAllLocalGeofenceEntityAsync()
        {
            return await database.Table<LocalGeofenceEntity>().ToListAsync();
        }

        public async Task<LocalGeofenceEntity> GetLocalGeofenceEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalGeofenceEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SaveLocalGeofenceEntityAsync(LocalGeofenceEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Plain inserts in one transaction, so an existing key fails the whole list instead of
        /// replacing.
        /// </summary>
        public async Task<int> SaveLocalGeofenceEntityBulkAsync(List<LocalGeofenceEntity> items, bool IsNew = false)
        {

            return await database.InsertAllAsync(items, true);

        }

        public async Task<int> DeleteLocalGeofenceEntityAsync(LocalGeofenceEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Same at-or-after tick comparison as the other by-date deletes.
        /// </summary>
        public async Task<int> DeleteLocalGeofenceEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalGeofenceEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// Returns all download status rows unfiltered.
        /// </summary>
        public async Task<List<DownloadStatusEntity>> GetAllDownloadStatusEntityAsync()
        {
            return await database.Table<DownloadStatusEntity>().ToListAsync();
        }

        public async Task<List<LocalTrackEntity>> GetAllLocalTrackEntityAsync()
        {
            return await database.Table<LocalTrackEntity>().ToListAsync();
        }

        /// <summary>
        /// Null when no track has that PkId.
        /// </summary>
        public async Task<LocalTrackEntity> GeLocalTrackEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalTrackEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SaveLocalTrackEntityAsync(LocalTrackEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// A batch containing a PkId already stored throws and inserts none of the list.
        /// </summary>
        public async Task<int> SaveLocalTrackEntityBulkAsync(List<LocalTrackEntity> items, bool IsNew = false)
        {

            return await database.InsertAllAsync(items, true);

        }

        public async Task<int> DeleteLocalTrackEntityAsync(LocalTrackEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Deletes tracks created at or after the given time; rows in other tables that refer to
        /// them are left untouched.
        /// </summary>
        public async Task<int> DeleteLocalTrackEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalTrackEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        public async Task<List<LocalSyncEntity>> GetAllLocalSyncEntityAsync()
        {
            return await database.Table<LocalSyncEntity>().ToListAsync();
        }

        /// <summary>
        /// Returns every sync row whose TableName equals tableName exactly; SQLite's = on text is
        /// case-sensitive by default, so a different casing matches nothing. It returns a list
        /// because nothing here keeps TableName unique.
        /// </summary>
        public async Task<List<LocalSyncEntity>> GeLocalSyncEntityByTableNameAsync(string tableName)
        {
            return await database.Table<LocalSyncEntity>().Where(x => x.TableName == tableName).ToListAsync();
        }

        public async Task<LocalSyncEntity> GetLocalSyncEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalSyncEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Inserts or replaces by key; compare UpdateLocalSyncEntityAsync, which can only change a
        /// row that already exists.
        /// </summary>
        public async Task<int> SaveLocalSyncEntityAsync(LocalSyncEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// UPDATE by primary key: returns 0 and writes nothing when no row has that key, so a new
        /// sync row must go through SaveLocalSyncEntityAsync.
        /// </summary>
        public async Task<int> UpdateLocalSyncEntityAsync(LocalSyncEntity item, bool IsNew = false)
        {
            return await database.UpdateAsync(item);
        }

        public async Task<int> DeleteLocalSyncEntityAsync(LocalSyncEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// The POI type group follows the same pattern as the groups above.
        /// </summary>
        public async Task<List<LocalPOITypeEntity>> GetAllPOITypeEntityAsync()
        {
            return await database.Table<LocalPOITypeEntity>().ToListAsync();
        }

        public async Task<LocalPOITypeEntity> GetLocalPOITypeEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalPOITypeEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SavePOITypeEntityAsync(LocalPOITypeEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> SavePOITypeEntityBulkAsync(List<LocalPOITypeEntity> items, bool IsNew = false)
        {

            return await database.InsertAllAsync(items, true);

        }

        public async Task<int> DeletePOITypeEntityAsync(LocalPOITypeEntity item)
        {
            return await database.DeleteAsync(item);
        }
        /// <summary>
        /// Removes POI types created at or after the date; points that refer to them stay in their
        /// own table.
        /// </summary>
        public async Task<int> DeletePOITypeByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalPOITypeEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// Unlike the other read-all methods, this one leaves out rows whose Deleted flag is set,
        /// so those points stay in the table but are hidden from the list.
        /// </summary>
        public async Task<List<LocalPOIEntity>> GetAllPOIEntityAsync()
        {
            return await database.Table<LocalPOIEntity>().Where(x => x.Deleted == false).ToListAsync();
        }

        /// <summary>
        /// No Deleted filter here: a point flagged Deleted is still returned by its key.
        /// </summary>
        public async Task<LocalPOIEntity> GetLocalPOIEntityByIdAsync(int PkID)
        {
            return await database.Table<LocalPOIEntity>().Where(i => i.PkId == PkID).FirstOrDefaultAsync();
        }

        public async Task<int> SavePOIEntityAsync(LocalPOIEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Batch insert in one transaction, like the other bulk saves.
        /// </summary>
        public async Task<int> SavePOIEntityBuldAsync(List<LocalPOIEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeletePOIEntityAsync(LocalPOIEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Removes rows outright, including any already flagged Deleted, when their CreatedAt is at
        /// or after the date.
        /// </summary>
        public async Task<int> DeletePOIEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalPOIEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        public async Task<List<LocalSettingEntity>> GetAllLocalSettingEntityAsync()
        {
            return await database.Table<LocalSettingEntity>().ToListAsync();
        }

        public async Task<LocalSettingEntity> GetLocalSettingEntityByIdAsync(int PkID)
        {
            return await database.Table<LocalSettingEntity>().Where(i => i.PkId == PkID).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Single-item overload; the list overload below shares the name but does a transactional
        /// plain insert instead of a replace.
        /// </summary>
        public async Task<int> SaveLocalSettingEntityAsync(LocalSettingEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Chosen when a List is passed; an existing key makes the whole batch fail, whereas the
        /// single-item overload replaces.
        /// </summary>
        public async Task<int> SaveLocalSettingEntityAsync(List<LocalSettingEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalSettingEntityAsync(LocalSettingEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// The tile service group follows the same read, save, delete and by-date pattern.
        /// </summary>
        public async Task<List<LocalTileServiceEntity>> GetAllLocalTileServiceEntityAsync()
        {
            return await database.Table<LocalTileServiceEntity>().ToListAsync();
        }

        public async Task<LocalTileServiceEntity> GetLocalTileServiceEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalTileServiceEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SaveLocalTileServiceEntityAsync(LocalTileServiceEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> SaveLocalTileServiceEntityBulkAsync(List<LocalTileServiceEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalTileServiceEntityAsync(LocalTileServiceEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Deletes tile services created at or after the date and returns the count removed.
        /// </summary>
        public async Task<int> DeleteLocalTileServiceEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalTileServiceEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// The download group follows the same pattern; it is a different table from
        /// DownloadStatusEntity.
        /// </summary>
        public async Task<List<LocalDownloadEntity>> GetAllLocalDownloadEntityAsync()
        {
            return await database.Table<LocalDownloadEntity>().ToListAsync();
        }

        public async Task<LocalDownloadEntity> GetLocalDownloadEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalDownloadEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SaveLocalDownloadEntityAsync(LocalDownloadEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> SaveLocalDownloadEntityBulkAsync(List<LocalDownloadEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalDownloadEntityAsync(LocalDownloadEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Deletes download rows created at or after the date.
        /// </summary>
        public async Task<int> DeleteLocalDownloadEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalDownloadEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }




        /// <summary>
        /// The LocalDocHutEntity group adds a lookup by AssetId to the usual pattern.
        /// </summary>
        public async Task<List<LocalDocHutEntity>> GetAllLocalDocHutEntityAsync()
        {
            return await database.Table<LocalDocHutEntity>().ToListAsync();
        }

        public async Task<LocalDocHutEntity> GetLocalDocHutEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalDocHutEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }


        /// <summary>
        /// Looks up by AssetId instead of the primary key; if several rows share an AssetId, the
        /// first one SQLite reads is returned, and no match gives null.
        /// </summary>
        public async Task<LocalDocHutEntity> GetLocalDocHutEntityByAssetIdAsync(int AssetId)
        {
            return await database.Table<LocalDocHutEntity>().Where(i => i.AssetId == AssetId).FirstOrDefaultAsync();
        }


        public async Task<int> SaveLocalDocHutEntityAsync(LocalDocHutEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// The whole list goes in one transaction and fails as a unit on a duplicate key.
        /// </summary>
        public async Task<int> SaveLocalDocHutEntityBulkAsync(List<LocalDocHutEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalDocHutEntityAsync(LocalDocHutEntity item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteLocalDocHutEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalDocHutEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// The LocalDocCampsiteEntity group mirrors the LocalDocHutEntity group.
        /// </summary>
        public async Task<List<LocalDocCampsiteEntity>> GetAllLocalDocCampsiteEntityAsync()
        {
            return await database.Table<LocalDocCampsiteEntity>().ToListAsync();
        }

        public async Task<LocalDocCampsiteEntity> GetLocalDocCampsiteEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalDocCampsiteEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }


        /// <summary>
        /// Internal counterpart of the AssetId lookup above; the first match or null, with no
        /// ordering among duplicates.
        /// </summary>
        internal async Task<LocalDocCampsiteEntity> GetLocalDocampsiteEntityByAssetIdAsync(int assetId)
        {
            return await database.Table<LocalDocCampsiteEntity>().Where(i => i.AssetId == assetId).FirstOrDefaultAsync();
        }


        public async Task<int> SaveLocalDocCampsiteEntityAsync(LocalDocCampsiteEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> SaveLocalDocCampsiteEntityBulkAsync(List<LocalDocCampsiteEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalDocCampsiteEntityAsync(LocalDocCampsiteEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Deletes campsite rows created at or after the date.
        /// </summary>
        public async Task<int> DeleteLocalDocCampsiteEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalDocCampsiteEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }




        /// <summary>
        /// Returns every comment row, including ones with IsDeleted set.
        /// </summary>
        public async Task<List<LocalTrailUserCommentEntity>> GetAllLocalTrailUserCommentEntityAsync()
        {
            return await database.Table<LocalTrailUserCommentEntity>().ToListAsync();
        }

        /// <summary>
        /// Returns the comments attached to one entity, leaving out rows with IsDeleted set.
        /// EntityType and EntityId must both match, so a matching EntityId under another EntityType
        /// is excluded; an entity with no comments yields an empty list.
        /// </summary>
        public async Task<List<LocalTrailUserCommentEntity>> GetAllLocalTrailUserCommentEntityForCommentControlAsync(Constants.EntityType entityType, long entityId)
        {
            return await database.Table<LocalTrailUserCommentEntity>().Where(x => x.EntityType == entityType && x.EntityId == entityId && x.IsDeleted == false).ToListAsync();
        }

        public async Task<LocalTrailUserCommentEntity> GetLocalTrailUserCommentEntityByIdAsync(int PkId)
        {
            return await database.Table<LocalTrailUserCommentEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Replaces a stored comment that has the same primary key, or adds it as a new row.
        /// </summary>
        public async Task<int> SaveLocalTrailUserCommentEntityAsync(LocalTrailUserCommentEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> SaveLocalTrailUserCommentEntityBulkAsync(List<LocalTrailUserCommentEntity> items, bool IsNew = false)
        {
            return await database.InsertAllAsync(items, true);
        }

        public async Task<int> DeleteLocalTrailUserCommentEntityAsync(LocalTrailUserCommentEntity item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Removes comment rows at or after the date outright, whatever their IsDeleted flag.
        /// </summary>
        public async Task<int> DeleteLocalTrailUserCommentEntityByDateAsync(DateTime lastSyncDate)
        {
            return await database.ExecuteAsync("Delete from LocalTrailUserCommentEntity where CreatedAt >= ? ", ToTicks(lastSyncDate));
        }

        /// <summary>
        /// The by-date deletes compare CreatedAt against this value. sqlite-net stores
        /// DateTimeOffset columns, and DateTime columns under storeDateTimeAsTicks, as ticks (a
        /// DateTimeOffset as UTC ticks), so this returns the value's ticks, read as UTC.
        /// </summary>
        public long ToTicks(DateTime value)
        {
            // The value's Ticks is passed through unchanged whatever its Kind. Example: a DateTime
            // with Ticks 1000 binds 1000 to the query.
            return value.Ticks;
        }
    }
}
