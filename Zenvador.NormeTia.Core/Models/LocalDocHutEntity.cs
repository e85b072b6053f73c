/*
 * Row shape for a hut in the local SQLite store. HutCategory is the only stored category field.
 * The flags below test it with a case-insensitive substring match, so one category text can set
 * more than one flag.
 */
using System;
using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Local copy of a DOC hut record; AssetId is the DOC asset id that LocalPOIEntity.AssetId
    /// points to. The Is* flags and category texts are worked out from HutCategory and not stored.
    /// </summary>
    public class LocalDocHutEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Introduction { get; set; }
        public string LocationString { get; set; }
        public string HutCategory { get; set; }

        /// <summary>
        /// Ignore stops sqlite-net from creating columns for these computed members, so each value
        /// is derived from HutCategory on every read.
        /// </summary>
        [Ignore]
        public bool IsBasic => IsCategory("Basic");
        /// <summary>
        /// Matching is by substring, so any category text that contains the word sets the flag; for
        /// example, "Serviced Alpine" sets IsServiced.
        /// </summary>
        [Ignore]
        public bool IsGreatWalk => IsCategory("Great Walk");
        [Ignore]
        public bool IsServiced => IsCategory("Serviced");
        [Ignore]
        public bool IsStandard => IsCategory("Standard");

        /// <summary>
        /// These descriptions are fixed texts, identical for every hut and never stored.
        /// </summary>
        [Ignore]
        public string HutCategoryBasicDescription => "Basic huts and bivvies give simple shelter with few or no facilities. No bookings: first come, first served.";
        [Ignore]
        public string HutCategoryGreatWalkDescription => "Great Walk huts have bunks with mattresses, water, toilets, heating and often lighting and cooking facilities. Book in advance.";
        [Ignore]
        public string HutCategoryServicedDescription => "Serviced huts have bunks with mattresses, water, toilets, hand basins and heating with fuel; a warden may be present.";
        [Ignore]
        public string HutCategoryStandardDescription => "Standard huts have bunks with mattresses, water and toilets; heating may not be provided.";

        private bool IsCategory(string category)
        {
            // A null HutCategory makes every flag false instead of throwing. OrdinalIgnoreCase
            // lets lower-case text such as "serviced" match.
            return HutCategory != null && HutCategory.IndexOf(category, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
