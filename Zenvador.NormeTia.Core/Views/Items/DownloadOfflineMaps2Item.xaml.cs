/*
 * Shows one offline map entry as a grid whose tap command starts downloading that map through the
 * shared cross-platform download manager.
 */
using System.Windows.Input;
using Zenvador.NormeTia.Core.Models;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadOfflineMaps2Item : Grid
    {
        private ICommand tapCommand;

        public OfflineDownloadItem Item { get; }

        public DownloadOfflineMaps2Item(OfflineDownloadItem item)
        {
            Item = item;
            // Set before InitializeComponent because TapCommand raises no change notification, so
            // bindings made while loading the markup would otherwise see null.
            tapCommand = new Command(OnTapped);
            InitializeComponent();
        }

        public ICommand TapCommand
        {
            get { return tapCommand; }
        }

        private void OnTapped(object sender)
        {
            IDownloadManager downloadManager = CrossDownloadManager.Current;
            // Item.URL is appended unchanged to the fixed storage path, so "europe.zip" requests
            // ".../maps/europe.zip".
            IDownloadFile file = downloadManager.CreateDownloadFile(string.Format("https://maps-storage.example/maps/{0}", Item.URL));
            downloadManager.Start(file, true);
        }
    }
}
