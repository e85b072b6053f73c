using SQLite;

namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// Tiles used by the map
    /// </summary>
    public class TileServiceEntity : SyncBase
    {
        /// <summary>
        /// Am Z Tile Server ME Style(Default)
        /// T1= New Tile URL
        /// T2= New Tile URL
        /// T3= New Tile URL
        /// </summary>
        public string TileCode { get; set; }
        /// <summary>
        /// Tile Service Name
        /// </summary>
        public string TileServiceName { get; set; }
        /// <summary>
        /// Tile Description
        /// </summary>
        public string TileServiceDescription { get; set; }
        /// <summary>
        /// URL Path used for geting a tile
        /// </summary>
        public string URLPath { get; set; }
        /// <summary>
        /// Available for offline use
        /// </summary>
        public bool OfflineSupport { get; set; }
    }
}
