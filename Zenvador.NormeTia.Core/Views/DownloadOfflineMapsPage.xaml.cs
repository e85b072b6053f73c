/*
 * Builds a two-section list of offline download items each time the page appears, and keeps each
 * item's progress and status current from broadcast messages. OnAppearing calls LoadForm, which
 * starts LoadDetailPage to fetch the items from the resolved IOfflineMapService and fill
 * DetailSection. OnAppearing then subscribes two handlers that find an item in the shared data
 * collection by FileId and update it on the main thread. OnDisappearing removes both
 * subscriptions.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.MessageCenter;

namespace Zenvador.NormeTia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadOfflineMapsPage : ContentPage
    {
        /// <summary>
        /// Shared by the page builder and the message handlers. LoadDetailPage replaces it with the
        /// fetched list, and the handlers search it by FileId. It starts empty, so a message that
        /// arrives before the first fetch matches nothing.
        /// </summary>
        ObservableCollection<OfflineDownloadItem> data = new ObservableCollection<OfflineDownloadItem>();
        public DownloadOfflineMapsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            LoadForm();

            // The handler changes properties on the same OfflineDownloadItem instance that was
            // passed to its row control, rather than rebuilding the section.
            MessagingCenter.Subscribe<DownloadProgressMessage>(this, "DownloadProgressMessage", (messageData) =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    // FirstOrDefault yields null when no item has this FileId, and the message is
                    // then ignored. If two items share a FileId, only the first is updated.
                    var item = data.Where(d => d.FileId == messageData.FileId).FirstOrDefault();
                    if(item != null)
                    {
                        item.PercentDone = messageData.Percentage;
                        item.DownloadStatus = messageData.Status;
                    }
                });

            });

            // The key string differs from the type name, and MessagingCenter matches on both, so
            // the sender must use "DownloadDeletedMessage" exactly. A delete resets the item to 0
            // percent and "Not Downloaded".
            MessagingCenter.Subscribe<DownloadDeleteMessage>(this, "DownloadDeletedMessage", (messageData) =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    var item = data.Where(d => d.FileId == messageData.FileId).FirstOrDefault();
                    if (item != null)
                    {
                        item.PercentDone = 0;
                        item.DownloadStatus = "Not Downloaded";
                    }
                });
            });
        }

        /// <summary>
        /// LoadDetailPage is async void and is not awaited here, so exceptions raised after its
        /// first await never reach this catch.
        /// </summary>
        private void LoadForm()
        {
            try
            {
                LoadDetailPage(3);
               }
            catch (Exception ex)
            {
                throw;
            }
           }

    private async void LoadDetailPage(int tileServiceEntity_id)
        {
            try
            {
                // Clearing first keeps a repeated appearance from stacking a second copy of both
                // sections.
                if(DetailSection.Children.Count > 0)
                {
                    DetailSection.Children.Clear();
                }

                // The field is replaced by a new instance. The handlers read the field each time
                // they run, so later messages search the new list.
                data = await IoC.Container.Resolve<IOfflineMapService>().GetOfflineDownloadItems();
                
                DetailSection.Children.Add(new ContentView()
                {
                    HeightRequest = 20,
                    BackgroundColor = Color.FromHex("#ffc225")
                });

                DetailSection.Children.Add(new Label
                {
                    Margin = new Thickness(10, 10, 10, 10),
                    Text = "North Island",
                    FontSize = 24,
                    TextColor = Color.White
                });

                // Items with ItemSubType "1" or "3" go under the North Island heading, ordered by
                // DisplayOrder. An item with a subtype outside "1" to "4" appears in neither
                // section.
                foreach(var offlineDownloadItem in data.Where(i => i.ItemSubType == "1" || i.ItemSubType == "3").OrderBy(o => o.DisplayOrder))
                {
                    // A 1-unit gray rule goes before each row as a separator.
                    DetailSection.Children.Add(new ContentView()
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.Gray
                    });

                    var offlineDownloadMapItem = new DownloadOfflineMapsItem(offlineDownloadItem);
                    DetailSection.Children.Add(offlineDownloadMapItem);
                }

                DetailSection.Children.Add(new ContentView()
                {
                    HeightRequest = 20,
                    BackgroundColor = Color.FromHex("#ffc225")
                });

                DetailSection.Children.Add(new Label
                {
                    Margin = new Thickness(10, 10, 10, 10),
                    Text = "South Island",
                    FontSize = 24,
                    TextColor = Color.White
                });

                foreach (var offlineDownloadItem in data.Where(i => i.ItemSubType == "2" || i.ItemSubType == "4").OrderBy(o => o.DisplayOrder))
                {
                    DetailSection.Children.Add(new ContentView()
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.Gray
                    });

                    var offlineDownloadMapItem = new DownloadOfflineMapsItem(offlineDownloadItem);
                    DetailSection.Children.Add(offlineDownloadMapItem);
                }

            }
            catch(Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Unsubscribing with the same type and key undoes each Subscribe from OnAppearing, so the
        /// next appearance does not add a second handler.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<DownloadProgressMessage>(this, "DownloadProgressMessage");
            MessagingCenter.Unsubscribe<DownloadDeleteMessage>(this, "DownloadDeletedMessage");
        }
    }
}
