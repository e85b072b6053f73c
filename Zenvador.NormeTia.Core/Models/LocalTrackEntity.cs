/*
 * Local SQLite row for a track. It holds the synced track fields (name, description, encoded path,
 * order and hazard flag) plus audit stamps, classification, region, guide and distance columns.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    public class LocalTrackEntity
    {
        /// <summary>
        /// The key has no AutoIncrement, so each row's PkId must be assigned before insert and must
        /// be unique.
        /// </summary>
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        /// <summary>
        /// UpdatedAt is nullable, so a row can have no update time, while CreatedAt always holds a
        /// value.
        /// </summary>
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string TrackName { get; set; }
        public string TrackDescription { get; set; }
        public string EncodedPath { get; set; }
        public int TrackOrder { get; set; }
        public bool HazardZone { get; set; }
        public bool Deleted { get; set; }
        public string Category { get; set; }
        public string MapName { get; set; }
        public string TaName { get; set; }
        public string TaRegion { get; set; }
        public string CycleType { get; set; }
        public string StatusType { get; set; }
        public int Sequence { get; set; }
        public string LegalStatus { get; set; }
        public string Notes { get; set; }
        public string HtmlLink { get; set; }
        public string Island { get; set; }
        public string Color { get; set; }
        public string GuideBook { get; set; }
        public string WalkId { get; set; }
        /// <summary>
        /// FromKm, ToKm and LengthKm are stored as separate columns, and nothing here derives
        /// LengthKm from the other two.
        /// </summary>
        public decimal FromKm { get; set; }
        public decimal ToKm { get; set; }
        public decimal LengthKm { get; set; }

        /// <summary>
        /// PDFItems is held as a single string column.
        /// </summary>
        public string PDFItems { get; set; }
    }
}
