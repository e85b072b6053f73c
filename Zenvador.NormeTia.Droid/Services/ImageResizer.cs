using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Autofac;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.Services;

namespace Zenvador.NormeTia.Droid.Services
{
    /// <summary>
    /// The offline map files in the app's files folder: the downloaded archive, written block by
    /// block, its tiles unzipped under Tiles/{tile type}/{z}/{x}/{y}.png, and the tiles the map asks for.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        static string LocalPath(string name)
        {
            return IoC.Container.Resolve<IFileHelperService>().GetLocalFilePath(name);
        }

        public void WriteBlockToFile(string path, long startPosition, byte[] blockData)
        {
            using (var stream = new FileStream(LocalPath(path), FileMode.OpenOrCreate, FileAccess.Write))
            {
                stream.Seek(startPosition, SeekOrigin.Begin);
                stream.Write(blockData, 0, blockData.Length);
            }
        }

        public void UnZip(string path, string toPath, string fileName, string fullPath)
        {
            ZipFile.ExtractToDirectory(LocalPath(path), LocalPath(toPath), true);
        }

        /// <summary>
        /// Deletes the tiles that the pack's archive holds from Tiles/{basePath}, then the archive;
        /// tiles of other packs of the same tile type stay.
        /// </summary>
        public Task DeleteUnZippedFiles(string basePath, string fileName, int fileId)
        {
            string archive = LocalPath(fileName);
            if (File.Exists(archive))
            {
                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.Name.Length > 0)
                        {
                            File.Delete(Path.Combine(LocalPath("Tiles/" + basePath), entry.FullName));
                        }
                    }
                }
                File.Delete(archive);
            }
            return Task.CompletedTask;
        }

        public async Task<byte[]> GetMapTile(string tileType, int x, int y, int z)
        {
            string tile = LocalPath($"Tiles/{tileType}/{z}/{x}/{y}.png");
            return File.Exists(tile) ? await File.ReadAllBytesAsync(tile) : null;
        }
    }
}
