/*
 * Shows one hut record looked up by asset id. The id is given at construction, and the database
 * lookup runs each time OnAppearing is called.
 */
namespace Zenvador.NormeTia.Core.ViewModels
{
    using Zenvador.NormeTia.Core.Models;
    using Zenvador.NormeTia.Core.Services;
    using System.Threading.Tasks;

    public class HutDetailPageViewModel : ViewModelBaseModel
    {
        private LocalDocHutEntity _Item;

        private int _AssetId;

        public LocalDocHutEntity Item
        {
            get => _Item;

            set => SetProperty(ref _Item, value);
        }

        public HutDetailPageViewModel(int assetId)
        {
            // An empty entity keeps Item non-null for bindings until the lookup completes.
            Item = new LocalDocHutEntity();
            _AssetId = assetId;
        }

        public async Task OnAppearing()
        {
            Item = await AppService.Database.GetLocalDocHutEntityByAssetIdAsync(_AssetId);
            // When no hut matches the id, Item stays an empty entity.
            if (Item == null)
            {
                Item = new LocalDocHutEntity();
            }
        }
    }
}
