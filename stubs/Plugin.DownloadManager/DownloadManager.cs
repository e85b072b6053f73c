// Stand-in for Plugin.DownloadManager: like Android's download manager it fetches the file in the
// background into the phone's download folder ($NORMETIA_DATA/Download, default <LocalApplicationData>/NormeTia).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public interface IDownloadFile
    {
        string Url { get; }
    }

    public interface IDownloadManager
    {
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new PhoneDownloadManager();
    }

    class DownloadFile : IDownloadFile
    {
        public DownloadFile(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    class PhoneDownloadManager : IDownloadManager
    {
        static readonly HttpClient client = new HttpClient();

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        /// <summary>
        /// mobileNetworkAllowed is ignored in this stub, unlike the library on Android, where false
        /// keeps the download to Wi-Fi; here the file is fetched over whatever network this machine
        /// has.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var root = Environment.GetEnvironmentVariable("NORMETIA_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NormeTia");
            var target = Path.Combine(root, "Download", Path.GetFileName(new Uri(file.Url).LocalPath));
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await client.GetByteArrayAsync(file.Url);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, bytes);
                    Console.Error.WriteLine("[download] " + file.Url + " -> " + target);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[download] " + file.Url + " failed: " + ex.Message);
                }
            });
        }
    }
}
