using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.MessageCenter;
using Zenvador.NormeTia.Core.Services;

namespace Zenvador.NormeTia.Droid.Services
{
    /// <summary>
    /// Receives the "Download" messages that OfflineMapService sends: "Start" downloads that file,
    /// "Delete" removes the pack's tiles and archive and then its record. "Pause" is handled by
    /// OfflineMapService itself.
    /// </summary>
    public static class DownloadService
    {
        public static void Subscribe()
        {
            // An activity created again must not leave a second receiver behind.
            MessagingCenter.Unsubscribe<DownloadMessage>(typeof(DownloadService), "Download");
            MessagingCenter.Subscribe<DownloadMessage>(typeof(DownloadService), "Download", (message) =>
            {
                Task.Run(async () =>
                {
                    try
                    {
                        IOfflineMapService offlineMapService = IoC.Container.Resolve<IOfflineMapService>();
                        if (message.Action == "Start")
                        {
                            await offlineMapService.DownloadOfflineMapFile(message.Url, message.FileId, message.TileType);
                        }
                        else if (message.Action == "Delete")
                        {
                            await DependencyService.Get<IImageResizer>().DeleteUnZippedFiles(message.TileType, message.Url, message.FileId);
                            await offlineMapService.DeleteFileRecord(message.FileId);
                        }
                    }
                    catch (Exception x)
                    {
                        Crashes.TrackError(x);
                    }
                });
            });
        }
    }
}
