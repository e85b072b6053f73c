/*
 * Declares offline map download management: an observable item collection, fetching download
 * items, starting and awaiting downloads by file id and tile type, and deleting file records and
 * files.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Zenvador.NormeTia.Core.Models;

namespace Zenvador.NormeTia.Core.Services
{
    public interface IOfflineMapService
    {
        ObservableCollection<OfflineDownloadItem> Items { get; }
        Task<ObservableCollection<OfflineDownloadItem>> GetOfflineDownloadItems();
        Task DownloadOfflineMapFile(string fileName, int fileId, string tileType);
        void StartDownloadingFile(int fileId, string url, string tileType);
        Task DeleteFileRecord(int fileId);
        void StartDeleteFile(string tileServiceEntity_TileCode, string fileName, int pkId);
    }




}
