/*
 * Lists the track sections for a page, loading them from the trail service each time the page
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Views;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TrackListViewModel : ViewModelBaseModel
    {
        private List<TrackListItem> _Items;
        ITrailService _trailService;

        public List<TrackListItem> Items
        {
            get
            { return _Items; }
            set
            {
                SetProperty(ref _Items, value);
            }
        }
        public TrackListViewModel()
        {
            _trailService = Autofac.ResolutionExtensions.Resolve<ITrailService>(Services.IoC.Container);

            Items = new List<TrackListItem>();

        }
        public async Task OnAppearing()
        {
            // Items is assigned twice, first the full list and then only the sections whose
            // HazardZone is false, so bound views may see two updates.
            Items = await _trailService.GetTrackSections();
            Items = Items.Where(x => x.HazardZone == false).ToList();

        }
    }
}
