/*
 * Declares platform file operations for local storage: resolving file and resource paths, checking
 * and deleting files, and copying a database file.
 */
namespace Zenvador.NormeTia.Core.Interfaces
{
    public interface IFileHelperService
    {
        string GetLocalFilePath(string filename);
        void CopyDatabaseIfNotExists(string dbPath, string dbFileName);
        bool FileExists(string dbPath);
        void DeleteFile(string dbPath);
        string GetLocalResourceFilePath(string name);
    }
}
