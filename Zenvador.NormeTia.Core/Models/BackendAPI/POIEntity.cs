namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// A point of interest synced from the backend. PkId comes from SyncBase and is not
    /// auto-numbered.
    /// </summary>
    public class POIEntity : SyncBase
    {
        /// <summary>
        /// Not nullable, so a POI without a position reads as 0, 0.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Not Used for now
        /// </summary>
        public double? Elevation { get; set; }
        /// <summary>
        /// POI Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// POI Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Formatted Description in html. Can be used in Xamarin Forms Web View
        /// for nice format rendering. Note, created using the rich text editor
        /// which support html.
        /// </summary>
        public string DescriptionHTML { get; set; }
        /// <summary>
        /// Html Hyperlink for a POI. Note this must begin with https://
        /// The user will only have direct connectivity when reading this detail
        /// when online,(no requirement to disable network as per maps)as it is
        /// not a requirement to use the map for this purpose. 
        /// </summary>
        public string HtmlLink { get; set; }
        /// <summary>
        /// Km marker on an specific track along with a titlee
        /// Eg SW corridor etc
        /// </summary>
        public double? KmMarker { get; set; }
        /// <summary>
        /// Not Used for now
        /// </summary>
        public double? KmMarkerNB { get; set; }
        /// <summary>
        /// Not Used for now
        /// </summary>
        public string Tags { get; set; }
        /// <summary>
        /// Not used for now
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Not Used for now
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Not Used for now
        /// </summary>
        public string SubType { get; set; }
        /// <summary>
        /// 1=Open and Public,2=Closed,3=Maintenance,4=On Infrastructure,5=Preffered Place To Buy
        /// </summary>
        public int PoiStatus { get; set; }
        /// <summary>
        ///  1=Editing,2=Invalid,3=Valid
        /// </summary>
        public int ApprovalStatus { get; set; }
        /// <summary>
        /// Deleted flag
        /// </summary>
        public bool Deleted { get; set; }
        /// <summary>
        /// Icon PK for a POI,
        /// </summary>
        public int POITypeID { get; set; }
    }
}
