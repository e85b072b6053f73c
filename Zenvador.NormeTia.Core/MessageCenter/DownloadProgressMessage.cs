/*
 * Progress payload for one download, keyed by FileId, with byte counts as longs, a double
 * Percentage and a free-text Status.
 */
namespace Zenvador.NormeTia.Core.MessageCenter
{
    public class DownloadProgressMessage
    {
        public int FileId { get; set; }

        public long BytesWritten { get; set; }

        public long TotalBytesWritten { get; set; }

        public long TotalBytesExpectedToWrite { get; set; }

        public double Percentage { get; set; }

        public string Status { get; set; }
    }
}
