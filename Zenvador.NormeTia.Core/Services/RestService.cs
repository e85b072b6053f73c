/*
 * Serializes a request object to JSON and posts it to a path under the backend base address.
 * Upload endpoints report success as a bool, while the sync header and data calls deserialize the
 * body into a typed response. Before sending, each call checks Xamarin.Essentials connectivity,
 * and without internet access it throws HttpRequestException. One HttpClient per RestService is
 * reused for every request.
 */
using Zenvador.NormeTia.Core.Models.BackendAPI.SyncModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Zenvador.NormeTia.Core.Services
{
    /// <summary>
    /// Posts JSON to the NormeTia backend, whose base address is the NORMETIA_BACKEND_URL setting.
    /// Every request is cancelled through the token source the caller passes, and fails without
    /// internet access.
    /// </summary>
    public class RestService
    {
        /// <summary>
        /// Relative paths are resolved against BaseAddress, so it needs a trailing slash: a base
        /// ending in /v1 without one would lose v1.
        /// </summary>
        private HttpClient _client;

        public RestService()
        {
            _client = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("NORMETIA_BACKEND_URL") ?? "https://api.normetia.example/")
            };
        }

        public async Task<SyncReqestHeaderResponse> PostSyncReqest(SyncReqestHeader request, CancellationTokenSource cts)
        {
            return await PostAsync<SyncReqestHeaderResponse>("api/sync/header", request, cts);
        }

        public async Task<SyncReqestDataResponse> PostSyncData(SyncReqestData request, CancellationTokenSource cts)
        {
            return await PostAsync<SyncReqestDataResponse>("api/sync/data", request, cts);
        }

        public async Task<bool> PostUserCommentData(SyncUserCommentData data, CancellationTokenSource cts)
        {
            return await PostAsync("api/upload/usercomments", data, cts);
        }

        public async Task<bool> PostTrailUserCommentData(SyncTrailUserCommentData data, CancellationTokenSource cts)
        {
            return await PostAsync("api/upload/trailusercomments", data, cts);
        }

        public async Task<bool> PostUserGeofenceEventData(SyncUserGeofenceEventData data, CancellationTokenSource cts)
        {
            return await PostAsync("api/upload/geofenceevents", data, cts);
        }

        public async Task<bool> PostUserEventData(SyncUserEventData data, CancellationTokenSource cts)
        {
            return await PostAsync("api/upload/userevents", data, cts);
        }

        /// <summary>
        /// True when the backend accepted the batch.
        /// </summary>
        private async Task<bool> PostAsync(string path, object data, CancellationTokenSource cts)
        {
            // Only a non-success status becomes false. No internet access, network failures and
            // cancellation still throw.
            using (var response = await SendAsync(path, data, cts))
            {
                return response.IsSuccessStatusCode;
            }
        }

        private async Task<T> PostAsync<T>(string path, object data, CancellationTokenSource cts)
        {
            using (var response = await SendAsync(path, data, cts))
            {
                // Here a non-success status throws HttpRequestException, and the body is read
                // under the same cancellation token.
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(cts.Token));
            }
        }

        private async Task<HttpResponseMessage> SendAsync(string path, object data, CancellationTokenSource cts)
        {
            // Checked before anything is sent, so an offline call fails at once.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new HttpRequestException("No internet access.");
            // Only the token of cts is used; cancelling and disposing it stay with the caller.
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            return await _client.PostAsync(path, content, cts.Token);
        }
    }
}
