namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// PkId comes from SyncBase without AutoIncrement, so each type needs its id set before insert.
    /// </summary>
    public class POITypeEntity : SyncBase
    {
        /// <summary>
        /// POI Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// POI Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Icon Name on the map UI
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Not Used for now
        /// </summary>
        public bool Active { get; set; }
    }
}
