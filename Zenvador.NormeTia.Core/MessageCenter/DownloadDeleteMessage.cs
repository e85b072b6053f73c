/*
 * Message payload holding only the integer FileId of a download.
 */
namespace Zenvador.NormeTia.Core.MessageCenter
{
    public class DownloadDeleteMessage
    {
        public int FileId { get; set; }
    }
}
