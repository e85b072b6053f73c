using SQLite;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// Progress of one offline map download, kept in the user database. PkId is the file id, set by
    /// the caller, so a later save updates the same row.
    /// </summary>
    public class DownloadStatusEntity
    {
        [PrimaryKey]
        public int PkId { get; set; }
        public string LocalPath { get; set; }
        public bool Processsed { get; set; }
        /// <summary>
        /// A fraction from 0 to 1.
        /// </summary>
        public double PercentDownload { get; set; }
        public string Status { get; set; }
        public string URL { get; set; }
        public long FileSize { get; set; }
        public long DownloadedLength { get; set; }
    }
}
