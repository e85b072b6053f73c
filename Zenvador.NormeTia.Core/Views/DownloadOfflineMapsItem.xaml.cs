/*
 * Displays one offline map entry as a tappable grid whose tap command starts either a delete or a
 * download through the offline map service. The view's Item status chooses the action, while the
 * command parameter, cast to OfflineDownloadItem, is the object whose status is changed and whose
 * identifiers are passed to the service.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Autofac;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Models;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadOfflineMapsItem : Grid
    {
        ICommand tapCommand;
        public OfflineDownloadItem Item { get; }
        IOfflineMapService _offlineMapService;
        public DownloadOfflineMapsItem(OfflineDownloadItem item)
        {
            // The command is created before InitializeComponent, so TapCommand is already non-null
            // when the XAML is loaded.
            tapCommand = new Command(OnTapped);
            Item = item;
            InitializeComponent();
            _offlineMapService = IoC.Container.Resolve<IOfflineMapService>();
        }

        public ICommand TapCommand => tapCommand;
        void OnTapped(object s)
        {
            if (Item.DownloadStatus == "Downloaded")
            {
                var item = (OfflineDownloadItem)s;
                if (item.DownloadStatus != "Deleting")
                {
                    // Marking the item Deleting before the service call makes any further tap on
                    // it do nothing until its status changes.
                    item.DownloadStatus = "Deleting";
                    _offlineMapService.StartDeleteFile(item.TileServiceEntity_TileCode, Item.URL, item.PkId);
                }
            }
            else
            {
                var item = (OfflineDownloadItem)s;
                // Any status other than Downloaded starts a download; a repeated tap while waiting
                // or deleting does nothing.
                if (item.DownloadStatus != "Waiting..." && item.DownloadStatus != "Deleting")
                {
                    item.DownloadStatus = "Waiting...";
                    _offlineMapService.StartDownloadingFile(item.FileId, item.URL, item.TileServiceEntity_TileCode);
                }
            }
        }
    }
}
