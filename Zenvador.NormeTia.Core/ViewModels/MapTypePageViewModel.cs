/*
 * Supplies the list of map types for a picker page and handles a tap on each entry. The view model
 * fills Items from the trail service each time the page appears, and empties it in Destroy. Each
 * MapListItem carries its own tap command. A tap records the chosen type in the application
 * properties under "Map_LastTileCode", which TrackDetailPageViewModel reads when it picks a tile
 * layer, and then broadcasts the type through MessagingCenter under "mapType".
 */
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class MapTypePageViewModel : ViewModelBaseModel
    {
        #region Properties

        private List<MapListItem> _Items;
        public List<MapListItem> Items
        {
            get { return _Items; }
            set
            {
                SetProperty(ref _Items, value);
            }
        }

        private ITrailService _trailService;
        #endregion
        public MapTypePageViewModel()
        {
            _trailService = Autofac.ResolutionExtensions.Resolve<ITrailService>(Services.IoC.Container);
            Items = new List<MapListItem>();
        }
        public void OnAppearing()
        {
            // The whole list is replaced on each appearance rather than merged, and it is assigned
            // through the setter so SetProperty can notify bound views.
            Items = _trailService.GetMapTypes();
        }
        public void Destroy()
        {
            Items = null;
            _Items = null;
        }
    }

    public class MapListItem
    {
        ICommand tapCommand;
        public MapListItem()
        {
            tapCommand = new Command(OnTapped);
        }
        public ICommand TapCommand
        {
            get { return tapCommand; }
        }
        public int PkId { get; set; }
        public string SelectedMapType { get; set; }

        /// <summary>
        /// Acts only when the command parameter is a boxed int; any other parameter, including
        /// null, does nothing. For the value 5 the download status records are checked first: if
        /// none has Status "Downloaded", a "page" message carrying "5" is sent, and the selection
        /// is neither stored nor broadcast.
        /// </summary>
        public void OnTapped(object s)
        {
            if (s is int)
            {
                if (System.Convert.ToInt16(s) == 5)
                {
                    // Runs the database query on a worker thread and blocks on Result until it
                    // finishes, so the check completes before the handler goes on.
                    var statusList = Task.Run(async () =>
                    {
                        return await AppService.UserDatabase.GetAllDownloadStatusEntityAsync();
                    }).Result;

                    if (statusList.Where(x => x.Status == "Downloaded").Count() == 0)
                    {
                        MessagingCenter.Send(this, "page", "5");
                        return;
                    }
                }
                // The property is written and persisted only when the key is missing or holds a
                // different value, so tapping the type already stored skips the save.
                if (Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    if (Application.Current.Properties["Map_LastTileCode"].ToString() != this.SelectedMapType)
                    {
                        Application.Current.Properties["Map_LastTileCode"] = this.SelectedMapType;
                        // The save is started without being awaited, so the "mapType" message
                        // below can go out before the properties reach storage.
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            await Application.Current.SavePropertiesAsync();
                        });
                    }
                }
                else
                {
                    Application.Current.Properties["Map_LastTileCode"] = this.SelectedMapType;
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await Application.Current.SavePropertiesAsync();
                    });
                }
                // Sent for every int parameter that gets past the download check, even when the
                // stored value did not change.
                MessagingCenter.Send(this, "mapType", this.SelectedMapType);
            }
        }
        private async Task OnTappedAsync(object s)
        {
            if (s is MapListItem)
            {
                MapListItem item = s as MapListItem;
                if (item.SelectedMapType == "NZLinzTopo50")
                {
                    var statusList = await AppService.UserDatabase.GetAllDownloadStatusEntityAsync().ConfigureAwait(false);

                    if (statusList.Where(x => x.Status == "Downloaded").Count() == 0)
                    {
                        MessagingCenter.Send(this, "page", item.SelectedMapType);
                        return;
                    }

                }
                if (Application.Current.Properties.ContainsKey("Map_LastTileCode"))
                {
                    if (Application.Current.Properties["Map_LastTileCode"].ToString() != this.SelectedMapType)
                    {
                        Application.Current.Properties["Map_LastTileCode"] = this.SelectedMapType;
                        await Application.Current.SavePropertiesAsync();
                    }
                }
                else
                {
                    Application.Current.Properties["Map_LastTileCode"] = this.SelectedMapType;
                    await Application.Current.SavePropertiesAsync();
                }
                MessagingCenter.Send(this, "mapType", item.SelectedMapType);
            }
        }
        public string MapDescription { get; set; }
    }
}
