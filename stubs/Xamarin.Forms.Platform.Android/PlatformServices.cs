// Stand-in for Xamarin.Forms.Platform.Android: what the Android platform gives Xamarin.Forms' core -
// the main (UI) thread with its queue, timers, opening addresses, sizes of views that have no native
// control, the system resources and the file behind Application.Properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The app's main thread: runs posted work one item at a time, in order.</summary>
    sealed class MainLooper : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _running;

        public static new MainLooper Current { get; private set; }

        public Thread Thread { get; }

        /// <summary>Stopwatch time of the last work posted or finished.</summary>
        public long LastActivity { get; private set; } = Stopwatch.GetTimestamp();

        public bool Busy => _running != 0 || _queue.Count > 0;

        public MainLooper()
        {
            Current = this;
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                _running = 1;
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    // On a phone this would end the app; here it is shown and the app goes on.
                    Console.WriteLine("[crash] " + ex);
                }
                finally
                {
                    _running = 0;
                    LastActivity = Stopwatch.GetTimestamp();
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            LastActivity = Stopwatch.GetTimestamp();
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class AndroidTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != MainLooper.Current.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The Android platform answers from the system's night-mode setting; this stub always
        /// answers Light.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Current.Post(_ => action(), null);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The Android platform downloads the address over HTTP; this stub throws for every
        /// address.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// The Android platform returns the app's isolated storage; this stub throws instead.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// The Android platform opens the address in another app; this stub only prints it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

        /// <summary>Calls back on the main thread after each interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => BeginInvokeOnMainThread(async () =>
        {
            do
                await Task.Delay(interval);
            while (callback());
        });

        public void QuitApplication() => HostConsole.Quit = true;

        /// <summary>
        /// A view with no native control to measure it: text takes about half its font size per
        /// character, wrapped to the width given; anything else asks for a 40-unit square.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // The Android platform measures the view's native control; this stub estimates the
            // size from the text length and font size alone.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Text;
            if (text == null)
                return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
            double fontSize = (view as IFontElement)?.FontSize ?? 14;
            double width = Math.Max(1, text.Length) * fontSize * 0.5;
            double lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * fontSize * 1.4));
        }
    }

    /// <summary>A phone screen of 1080 x 1920 pixels at the density NORMETIA_DENSITY gives (2 unless set).</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor =>
            double.TryParse(Environment.GetEnvironmentVariable("NORMETIA_DENSITY"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 2;
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The Android platform fills this dictionary with its built-in text styles; this stub
        /// returns it empty.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in $NORMETIA_DATA/properties.json between starts.</summary>
    sealed class Deserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("NORMETIA_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NormeTia"), "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                {
                    var v = p.Value;
                    properties[p.Name] = v.ValueKind == JsonValueKind.String ? v.GetString()
                        : v.ValueKind == JsonValueKind.Number ? (v.TryGetInt64(out var l) ? l : v.GetDouble())
                        : v.ValueKind == JsonValueKind.True ? true
                        : v.ValueKind == JsonValueKind.False ? false
                        : (object)null;
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties));
            return Task.CompletedTask;
        }
    }
}
