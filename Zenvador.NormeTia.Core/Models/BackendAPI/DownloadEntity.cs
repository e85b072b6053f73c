namespace Zenvador.NormeTia.Core.Models.BackendAPI
{

    /// <summary>
    /// Inherits SyncBase, so PkId is a primary key without AutoIncrement and must be set before
    /// insert.
    /// </summary>
    public class DownloadEntity : SyncBase
    {
        /// <summary>
        /// Display Name hosted in the cloud
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Description hosted in the cloud
        /// </summary>
        public string FileDescription { get; set; }
        /// <summary>
        /// Name of the zip file hosted in the cloud
        /// </summary>
        public string Blob { get; set; }
        /// <summary>
        /// URL for in the cloud file
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// Item Type for determining the manner in which the item is to be used
        /// </summary>
        public string ItemType { get; set; }
        /// <summary>
        /// Item Detail Type for determining the manner in which the item is to be used
        /// </summary>
        public string ItemSubType { get; set; }
        /// <summary>
        /// Ref to the TileServiceEntity PKID (GUID)
        /// Used in TileServiceEntity download item
        /// for any reference checks when deleting
        /// </summary>
        public string TileServiceEntity_Id { get; set; }
        /// <summary>
        /// Ref to the TrailEntity PKID (GUID)
        /// Used in TrailEntity download item
        /// for any reference checks when deleting
        /// </summary>
        public string TrailEntity_Id { get; set; }
        /// <summary>
        /// DisplayOrder when downloaded,if it is for tiles this
        /// value will be used as the tile
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// An int caps this at 2,147,483,647. If it counts bytes, that is just under 2 GiB, and a
        /// larger file overflows the range.
        /// </summary>
        public int FileSize { get; set; }
    }
}
