namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// Track Entity, Tracks
    /// consiss of several track points
    /// to represent a track, trail,
    /// ride or similar. They represent a
    /// mappable route.
    /// </summary>
    public class TrackEntity : SyncBase
    {
        /// <summary>
        /// Track Name
        /// </summary>
        public string TrackName { get; set; }
        /// <summary>
        /// Track Description
        /// </summary>
        public string TrackDescription { get; set; }
        /// <summary>
        /// Encoded Path
        /// points
        /// </summary>
        public string EncodedPath { get; set; }
        /// <summary>
        /// Order in which tracks are to be displayed
        /// </summary>
        public int TrackOrder { get; set; }
        /// <summary>
        /// If the track is a hazards zone
        /// </summary>
        public bool HazardZone { get; set; }
    }
}
