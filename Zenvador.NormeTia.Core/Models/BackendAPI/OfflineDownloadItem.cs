namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// Downloads which can be downloaded free of charge
    /// </summary>
    public class OfflineDownloadItem : SyncBase
    {

    }
}
