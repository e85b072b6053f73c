/*
 * Declares trail map data access: tracks and points of interest as local entities, track sections
 * by id or name, trail status items, map types and a settable camera position.
 */
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Services
{
    public interface ITrailService
    {
        Task<List<LocalTrackEntity>> GetTrackPolylinesAsync();

        Task<List<LocalPOIEntity>> GetPOIEntityItemsAsync();

        Xamarin.Forms.GoogleMaps.CameraPosition CameraPosition { get; set; }
        Task<List<TrackListItem>> GetTrackSections();
        bool PinsLoaded();

        /// <summary>
        /// Returns TrackItem objects, unlike GetTrackPolylinesAsync, which returns LocalTrackEntity
        /// objects.
        /// </summary>
        Task<List<TrackItem>> GetTrackPolylines_iOS_Async();
        Task<List<TrackItem>> GetTrackSectionByTrackItemId(int id);

        Task<TrackItem> GetTrackSectionByTrackName(string name);
        Task<string> GetLocString(bool requestLocation);
        Task<List<LocalTrackStatusEntity>> GetTrailStatusItems();
        Task<List<LocalEnhancedTrackStatusEntity>> GetEnhancedTrailStatusItems();
        /// <summary>
        /// Synchronous, like PinsLoaded and CameraPosition; the other members return tasks.
        /// </summary>
        List<MapListItem> GetMapTypes();
        Task ProcessOldDatabaseAsync();
        Task LogUsage(string eventType);
    }



}
