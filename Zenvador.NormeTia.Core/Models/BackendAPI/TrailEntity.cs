namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// A Trail
    /// is a grouping
    /// entity for a
    /// bunch of tracks
    /// or routes some
    /// represent a trail.
    /// </summary>
    public class TrailEntity : SyncBase
    {
        /// <summary>
        /// Trail Name
        /// </summary>
        public string TrailName { get; set; }
        /// <summary>
        /// Trail Descrption
        /// </summary>
        public string TrailDescription { get; set; }
    }
}
