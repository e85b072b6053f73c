// Stand-in for Xamarin.Essentials Browser: prints "[browser] <address>" to stdout and records it in Opened;
// a loopback address (127.0.0.1/localhost) is also visited as a browser would, following its redirects
// while they stay on this machine (how the sign-in page hands its answer to MSAL's loopback listener).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        public static List<string> Opened = new List<string>();

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.AbsoluteUri, BrowserLaunchMode.SystemPreferred);

        // Returns once the browser is launched, not when the page has loaded: MSAL only starts listening
        // for the redirect after this returns.
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened)
                Opened.Add(uri);
            Console.WriteLine("[browser] " + uri);
            var address = new Uri(uri);
            if (address.IsLoopback)
                Task.Run(() => VisitAsync(address));
            return Task.CompletedTask;
        }

        static async Task VisitAsync(Uri address)
        {
            // Only loopback addresses are visited, so the stand-ins' self-signed certificates are accepted.
            using var handler = new HttpClientHandler { AllowAutoRedirect = false, ServerCertificateCustomValidationCallback = (m, c, ch, e) => true };
            using var client = new HttpClient(handler);
            try
            {
                for (int hop = 0; hop < 10 && address.IsLoopback; hop++)
                {
                    HttpResponseMessage response = null;
                    for (int attempt = 0; response == null; attempt++)
                    {
                        try
                        {
                            response = await client.GetAsync(address);
                        }
                        catch (HttpRequestException) when (attempt < 20)
                        {
                            // The listener may not be up yet.
                            await Task.Delay(250);
                        }
                    }
                    if (response.Headers.Location == null)
                        return;
                    address = new Uri(address, response.Headers.Location);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[browser] " + address + ": " + ex.Message);
            }
        }
    }
}
