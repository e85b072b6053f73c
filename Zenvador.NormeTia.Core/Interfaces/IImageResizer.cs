/*
 * Declares map-file operations: writing a byte block at a file offset, unzipping, deleting
 * unzipped files, and fetching tile bytes by type and x, y, z.
 */
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Interfaces
{
    public interface IImageResizer
    {
        void WriteBlockToFile(string path, long startPosition, byte[] blockData);
        void UnZip(string path, string toPath, string fileName, string fullPath);
        Task DeleteUnZippedFiles(string basePath, string fileName, int fileId);
        Task<byte[]> GetMapTile(string tileType, int x, int y, int z);
    }
}
