/*
 * Message payload for one download: file id, Url, tile type and an action string.
 */
namespace Zenvador.NormeTia.Core.MessageCenter
{
    public class DownloadMessage
    {
        public int FileId { get; set; }

        public string Url { get; set; }

        public string TileType { get; set; }

        public string Action { get; set; }
    }
}
