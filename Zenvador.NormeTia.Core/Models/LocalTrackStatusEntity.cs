/*
 * Local SQLite row for a track status notice, with From and To dates and texts, details, an
 * alternative, an encoded path, an order and a deleted flag.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.Models
{
    public class LocalTrackStatusEntity
    {
        /// <summary>
        /// PkId is assigned by the caller, because there is no AutoIncrement.
        /// </summary>
        [PrimaryKey]
        public int PkId { get; set; }

        public string TrackName { get; set; }

        public string TrackDescription { get; set; }
        public DateTime FromDate { get; set; }
        public string FromText { get; set; }

        public DateTime ToDate { get; set; }
        public string ToText { get; set; }

        /// <summary>
        /// Joins FromText and ToText with " until ", ignoring the DateTime fields; for example, "1
        /// May" and "3 May" give "1 May until 3 May". The value is not stored as a column.
        /// </summary>
        [Ignore]
        public string TimeFrameText => $"{FromText} until {ToText}";

        public string Details { get; set; }
        public string Alternative { get; set; }
        public bool Deleted { get; set; }

        public string EncodedPath { get; set; }
        public int Order { get; set; }

        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
    }
}
