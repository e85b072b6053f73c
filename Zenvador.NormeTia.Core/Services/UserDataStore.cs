/*
 * Keeps the user's comments, trail comments, geofence events, user events and download status in a
 * SQLite file of its own, through one sqlite-net async connection. The constructor blocks until
 * each table exists, so every method works once the store is built. Pending rows are picked out by
 * their Processsed flag. Saves insert or replace by primary key, and deletes remove the row with
 * the item's key.
 */
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.UserData;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Services
{
    /// <summary>
    /// The user's own data: comments, events and download progress, kept apart from the synced
    /// local database so a new local database leaves it alone.
    /// </summary>
    public class UserDataStore
    {
        private readonly SQLiteAsyncConnection database;

        public UserDataStore(string dbPath)
        {
            // Dates are stored as ticks, so switching this on an existing file would misread dates
            // already written. SharedCache lets connections to the same file in this process share
            // one cache.
            database = new SQLiteAsyncConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, storeDateTimeAsTicks: true);
            // Wait blocks the calling thread and rethrows a failure as an AggregateException.
            // CreateTableAsync makes a missing table and adds missing columns to an existing one,
            // keeping its rows.
            database.CreateTableAsync<UserCommentEntity>().Wait();
            database.CreateTableAsync<TrailUserCommentEntity>().Wait();
            database.CreateTableAsync<UserGeofenceEventEntity>().Wait();
            database.CreateTableAsync<UserEventEntity>().Wait();
            database.CreateTableAsync<DownloadStatusEntity>().Wait();
        }

        public async Task<List<DownloadStatusEntity>> GetAllDownloadStatusEntityAsync()
        {
            return await database.Table<DownloadStatusEntity>().ToListAsync();
        }

        public async Task<DownloadStatusEntity> GetDownloadStatusEntityByIdAsync(int PkId)
        {
            // Null when no row has that PkId.
            return await database.Table<DownloadStatusEntity>().Where(i => i.PkId == PkId).FirstOrDefaultAsync();
        }

        public async Task<int> SaveDownloadStatusEntityAsync(DownloadStatusEntity item, bool IsNew = false)
        {
            // A row with the same primary key is replaced as a whole, not merged. The result is
            // the number of rows written.
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteDownloadStatusEntityAsync(DownloadStatusEntity item)
        {
            // Deletes by the item's primary key; for an entity type without one, sqlite-net
            // throws.
            return await database.DeleteAsync(item);
        }

        public async Task<List<UserCommentEntity>> GetAllUserCommentEntityByProcessedStatusAsync(bool processed)
        {
            // False gives the rows not yet marked processed, true the others.
            return await database.Table<UserCommentEntity>().Where(x => x.Processsed == processed).ToListAsync();
        }

        public async Task<int> SaveUserCommentEntityAsync(UserCommentEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteUserCommentEntityAsync(UserCommentEntity item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<List<TrailUserCommentEntity>> GetAllTrailUserCommentEntityByProcessedStatusAsync(bool processed)
        {
            return await database.Table<TrailUserCommentEntity>().Where(x => x.Processsed == processed).ToListAsync();
        }

        public async Task<List<TrailUserCommentEntity>> GetAllTrailUserCommentEntityForCommentControlAsync(Constants.EntityType entityType, long entityId)
        {
            // Matches type and id together, so equal ids under different entity types stay apart.
            return await database.Table<TrailUserCommentEntity>().Where(x => x.EntityType == entityType && x.EntityId == entityId).ToListAsync();
        }

        public async Task<int> SaveTrailUserCommentEntityAsync(TrailUserCommentEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteTrailUserCommentEntityAsync(TrailUserCommentEntity item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<List<UserGeofenceEventEntity>> GetAllUserGeofenceEventEntityByProcessedStatusAsync(bool processed)
        {
            return await database.Table<UserGeofenceEventEntity>().Where(x => x.Processsed == processed).ToListAsync();
        }

        public async Task<int> DeleteUserGeofenceEventEntityAsync(UserGeofenceEventEntity item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<List<UserEventEntity>> GetAllUserEventEntityByProcessedStatusAsync(bool processed)
        {
            return await database.Table<UserEventEntity>().Where(x => x.Processsed == processed).ToListAsync();
        }

        public async Task<int> SaveUserEventEntityAsync(UserEventEntity item, bool IsNew = false)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteUserEventEntityAsync(UserEventEntity item)
        {
            return await database.DeleteAsync(item);
        }
    }
}
