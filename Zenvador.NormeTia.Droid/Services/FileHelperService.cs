using System;
using System.IO;
using Zenvador.NormeTia.Core.Interfaces;

namespace Zenvador.NormeTia.Droid.Services
{
    /// <summary>
    /// The app's files folder ($NORMETIA_DATA/files, the phone's app storage) and the assets that ship
    /// with the head (its Assets folder).
    /// </summary>
    public class FileHelperService : IFileHelperService
    {
        static string FilesFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetEnvironmentVariable("NORMETIA_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NormeTia"), "files");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(FilesFolder, filename);
        }

        /// <summary>
        /// Copies the database of that name from the assets when the app ships one; none ships, and
        /// the stores create their tables in a new file.
        /// </summary>
        public void CopyDatabaseIfNotExists(string dbPath, string dbFileName)
        {
            var bundled = GetLocalResourceFilePath(dbFileName);
            if (!File.Exists(dbPath) && File.Exists(bundled))
            {
                File.Copy(bundled, dbPath);
            }
        }

        public bool FileExists(string dbPath)
        {
            return File.Exists(dbPath);
        }

        public void DeleteFile(string dbPath)
        {
            File.Delete(dbPath);
        }

        public string GetLocalResourceFilePath(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Assets", name);
        }
    }
}
