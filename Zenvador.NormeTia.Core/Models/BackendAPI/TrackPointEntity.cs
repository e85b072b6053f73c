namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// Row order is not guaranteed, so sort by PointOrder to rebuild a track.
    /// </summary>
    public class TrackPointEntity : SyncBase
    {
        /// <summary>
        /// Track Name
        /// </summary>
        public string TrackName { get; set; }
        /// <summary>
        /// GPS Latitude for the parent track point
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// GPS Longitude for the parent track point
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// Track Point position on the map for a given track
        /// </summary>
        public int PointOrder { get; set; }

        /// <summary>
        /// A string, while SyncBase.PkId is an int, so a match needs a conversion.
        /// </summary>
        public string TrackID { get; set; }
    }
}
