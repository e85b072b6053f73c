/*
 * Hands out lazily created, process-wide database stores and removes superseded local database
 * files. Database and UserDatabase each get the file helper on first use and call
 * CopyDatabaseIfNotExists for their file. They then cache one store in a static field that later
 * reads reuse. ProcessOldDatabaseAsync copies download-status rows from localdb.db3 into the user
 * database, then closes and deletes that file, and also deletes the other listed files.
 * IoC.Container must be built before these members run, since each of them may resolve from it.
 */
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.Models;
using System;
using Autofac;

namespace Zenvador.NormeTia.Core.Services
{
    public class AppService
    {
        /// <summary>
        /// Cached store for the current database file; the Database getter builds it once and
        /// nothing here resets it.
        /// </summary>
        static LocalDataStore database;

        /// <summary>
        /// Store for the legacy file; it is set back to null after its connection closes, so a
        /// later OldDatabase read would build a new store.
        /// </summary>
        static LocalDataStore oldDatabase;

        static UserDataStore userDatabase;

        /// <summary>
        /// Shared by every member; whichever member runs first resolves it from the container.
        /// </summary>
        static IFileHelperService fileHelper;

        public static async System.Threading.Tasks.Task ProcessOldDatabaseAsync()
        {
            if (fileHelper == null)
            {
                fileHelper = IoC.Container.Resolve<IFileHelperService>();
            }
            //Clean up older databases
            var path = fileHelper.GetLocalFilePath("localdb.db3");
            if (fileHelper.FileExists(path))
            {
                // A null result skips the copy, but the legacy file is still closed and deleted
                // below.
                var status = await OldDatabase.GetAllDownloadStatusEntityAsync();

                if (status != null)
                {
                    foreach (var item in status)
                    {
                        // Rows already in the user database with the same PkId are left untouched,
                        // so existing user data wins over the legacy copy.
                        if ((await UserDatabase.GetDownloadStatusEntityByIdAsync(item.PkId) == null))
                        {
                            await UserDatabase.SaveDownloadStatusEntityAsync(item, true);
                        }
                    }

                }
                //Keep what we can, then close the old database's connection and delete it
                await OldDatabase.CloseConnectionAsync();
                // The connection is closed before the field is cleared and the file is deleted.
                oldDatabase = null;
                fileHelper.DeleteFile(path);
            }
            // Nothing is migrated from the remaining files; each one is only deleted when present.
            path = fileHelper.GetLocalFilePath("localdb_V2_2.db3");
            //Cleanup Database
            if (fileHelper.FileExists(path))
            {
                fileHelper.DeleteFile(path);
            }
           
            //Database v2
            path = fileHelper.GetLocalFilePath("localdb_V2.db3");
            //Cleanup Database
            if (fileHelper.FileExists(path))
            {
                fileHelper.DeleteFile(path);
            }
            //Database v2.1
            path = fileHelper.GetLocalFilePath("localdb_V2_1.db3");
            //Cleanup Database
            if (fileHelper.FileExists(path))
            {
                fileHelper.DeleteFile(path);
            }
            //Database v3.1
            path = fileHelper.GetLocalFilePath("localdb_V3_1.db3");
            //Cleanup Database
            if (fileHelper.FileExists(path))
            {
                fileHelper.DeleteFile(path);
            }
            //Database v3.2
            path = fileHelper.GetLocalFilePath("localdb_V3_2.db3");
            //Cleanup Database
            if (fileHelper.FileExists(path))
            {
                fileHelper.DeleteFile(path);
            }


        }



        public static LocalDataStore Database
        {
            get
            {
                if (database == null)
                {
                    if (fileHelper == null)
                    {
                        fileHelper = IoC.Container.Resolve<IFileHelperService>();
                    }
                    // Later reads skip this block and return the cached store.
                    var path = fileHelper.GetLocalFilePath("localdb_V5_1.db3");
                    fileHelper.CopyDatabaseIfNotExists(path, "localdb_V5_1.db3");
                    database = new LocalDataStore(path);
                }
                return database;
            }
        }

        public static LocalDataStore OldDatabase
        {
            get
            {
                if (oldDatabase == null)
                {
                    // Unlike the other getters, this one resolves the helper directly and skips
                    // the copy step, so it builds the store on whatever is at localdb.db3.
                    oldDatabase = new LocalDataStore(IoC.Container.Resolve<IFileHelperService>().GetLocalFilePath("localdb.db3"));
                }
                return oldDatabase;
            }
        }

        public static UserDataStore UserDatabase
        {
            get
            {
                if (userDatabase == null)
                {
                    if (fileHelper == null)
                    {
                        fileHelper = IoC.Container.Resolve<IFileHelperService>();
                    }
                    var path = fileHelper.GetLocalFilePath("userdb.db3");
                    fileHelper.CopyDatabaseIfNotExists(path, "userdb.db3");
                    userDatabase = new UserDataStore(path);
                }
                return userDatabase;
            }
        }
    }
}
