using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Helpers
{
    /// <summary>
    /// Downloads a file as several byte ranges fetched side by side and hands the joined bytes to
    /// the callback. The caller saves them itself, so fileOut is only a name for the result.
    /// </summary>
    public class DownloadEngine
    {
        private static readonly HttpClient client = new HttpClient();

        public async Task SplitDownloadArray(string url, double parts, string fileOut, Action<byte[]> callback)
        {
            using (var head = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url)))
            {
                head.EnsureSuccessStatusCode();
                long length = head.Content.Headers.ContentLength.Value;
                long partSize = (long)Math.Ceiling(length / parts);
                var ranges = Enumerable.Range(0, (int)Math.Ceiling(length / (double)partSize))
                    .Select(i => DownloadRange(url, i * partSize, Math.Min(length, (i + 1) * partSize) - 1));
                var pieces = await Task.WhenAll(ranges);
                callback(pieces.SelectMany(p => p).ToArray());
            }
        }

        private static async Task<byte[]> DownloadRange(string url, long from, long to)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Range = new RangeHeaderValue(from, to);
            using (var response = await client.SendAsync(request))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }
    }
}
