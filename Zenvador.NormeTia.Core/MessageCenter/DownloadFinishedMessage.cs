/*
 * Message payload that pairs a download's Url with its resulting FilePath.
 */
namespace Zenvador.NormeTia.Core.MessageCenter
{
    public class DownloadFinishedMessage
    {
        public string Url { get; set; }

        public string FilePath { get; set; }
    }
}
