/*
 * Row shape for a point of interest in the local SQLite store. sqlite-net maps each property to a
 * column, and the nullable members store NULL when they have no value.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a POIEntity row, plus the DOC AssetId that links a hut or campsite POI to its detail row.
    /// </summary>
    public class LocalPOIEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Latitude and longitude are plain doubles. A missing position is therefore stored as 0,
        /// unlike Elevation, which can be NULL.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Elevation { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DescriptionHTML { get; set; }
        public string HtmlLink { get; set; }
        /// <summary>
        /// Both km markers are nullable, so a point without a marker keeps NULL rather than 0.
        /// </summary>
        public double? KmMarker { get; set; }
        public double? KmMarkerNB { get; set; }
        public string Tags { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string SubType { get; set; }
        /// <summary>
        /// PoiStatus and ApprovalStatus are stored as raw ints, and their values are not given
        /// meanings here.
        /// </summary>
        public int PoiStatus { get; set; }
        public int ApprovalStatus { get; set; }
        public bool Deleted { get; set; }
        public int POITypeID { get; set; }
        public int AssetId { get; set; }
    }
}
