/*
 * Local SQLite row for a track status notice over a time window, with details, an alternative, an
 * encoded path, a display order and a deleted flag.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.Models
{
    public class LocalEnhancedTrackStatusEntity
    {
        /// <summary>
        /// The key is not auto-incremented, so callers must set it before insert. A second row with
        /// the same key breaks the primary-key constraint.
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
        /// Built from the text fields, not from FromDate or ToDate; for example, "Monday" and
        /// "Friday" give "Monday until Friday". [Ignore] keeps it out of the table.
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
