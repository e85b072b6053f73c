using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using Zenvador.NormeTia.Core.Services;

namespace NormeTia.Tests
{
    /// <summary>
    /// The map jobs as a person does them: the app started as its own process on a phone storage
    /// synced once from the backend stand-in, driven by the console, and started again where a job
    /// spans a restart (the map loads its tracks on its first appearing, so a sync shows at the next start).
    /// </summary>
    public class MapJobTests
    {
        static readonly Lazy<string> Synced = new Lazy<string>(() =>
        {
            string data = Path.Combine(Path.GetTempPath(), "normetia-map-" + Guid.NewGuid().ToString("N"));
            using (var phone = new Phone(data))
                Assert.Contains("Done Downloading Data...", phone.Run("menu Sync_Data") + phone.Run("show"));
            return data;
        });

        /// <summary>A copy of the synced phone storage for one test.</summary>
        static string Storage()
        {
            string data = Synced.Value + "-" + Guid.NewGuid().ToString("N");
            foreach (var file in Directory.GetFiles(Synced.Value, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(data, Path.GetRelativePath(Synced.Value, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            return data;
        }

        /// <summary>One start of the app; each command returns what it printed once the console prompts again.</summary>
        sealed class Phone : IDisposable
        {
            readonly Process _app;
            readonly string _data;

            public Phone(string data, string permission = "granted")
            {
                _data = data;
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Zenvador.NormeTia.Droid.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
                start.Environment["NORMETIA_DATA"] = data;
                start.Environment["NORMETIA_LOCATION_PERMISSION"] = permission;
                start.Environment["NORMETIA_BACKEND_URL"] = Environment.GetEnvironmentVariable("NORMETIA_BACKEND_URL") ?? "http://127.0.0.1:5080/";
                _app = Process.Start(start);
                Read();
            }

            public string Run(string command)
            {
                _app.StandardInput.WriteLine(command);
                return Read();
            }

            /// <summary>Shows the current page and counts the drawn pixels of its map overlay.</summary>
            public (string Text, SKBitmap Overlay, int Drawn) Show()
            {
                string text = Run("show");
                var overlay = SKBitmap.Decode(Path.Combine(_data, "screens", text.Split('(', ')')[1] + ".png"));
                return (text, overlay, overlay.Pixels.Count(p => p.Alpha > 0));
            }

            string Read()
            {
                var text = new StringBuilder();
                // The console prompts "> " at the start of a line once the command has settled.
                for (int c; (c = _app.StandardOutput.Read()) >= 0;)
                {
                    text.Append((char)c);
                    int n = text.Length;
                    if (c == ' ' && n >= 2 && text[n - 2] == '>' && (n == 2 || text[n - 3] == '\n'))
                        break;
                }
                Assert.DoesNotContain("[crash]", text.ToString());
                return text.ToString();
            }

            public void Dispose()
            {
                _app.StandardInput.WriteLine("quit");
                _app.WaitForExit();
            }
        }

        static string[] Pins(string show) => show.Split('\n').Single(l => l.StartsWith("  pins:")).Substring(7).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        [Fact]
        public void AfterASyncTheMapShowsTracksKmMarkersAndPinsByZoomSettingsAndView()
        {
            string data = Storage();
            using var phone = new Phone(data);

            string map = phone.Run("show");
            // The hazard section 3 is left out; a km marker for each km from 0 to 114.
            Assert.Contains("tracks: 1, 2, 4, 5, 6\n", map);
            Assert.Contains("km markers: 115\n", map);
            Assert.Contains("Twilight Beach stream", Pins(map));
            // A pan to Hukatere brings its water tank into view; the huts were all added at the start.
            var there = Pins(phone.Run("pan -0.39 0.31") + phone.Run("show"));
            Assert.Contains("Hukatere Hut tank", there);
            Assert.Contains("Herekino Hut", there);
            // Zoom 9 to 11 hides km and water pins, zoom 8 hides all, zoom 12 shows all again.
            var wide = Pins(phone.Run("zoom 10") + phone.Run("show"));
            Assert.Contains("Hukatere Hut", wide);
            Assert.DoesNotContain("Hukatere Hut tank", wide);
            Assert.Empty(Pins(phone.Run("zoom 8") + phone.Run("show")));
            Assert.Contains("Hukatere Hut tank", Pins(phone.Run("zoom 12") + phone.Run("show")));
            // A marker setting turned off on the settings page hides its pins when the page closes.
            phone.Run("menu Map_Markers");
            phone.Run("tap Show Huts");
            var noHuts = Pins(phone.Run("back") + phone.Run("show"));
            Assert.DoesNotContain(noHuts, p => p.EndsWith(" Hut"));
            Assert.Contains("Twilight Campsite", noHuts);
        }

        [Fact]
        public void ButtonsChangeTheOverlayAndTheSettingsMapTypeAndCameraAreKept()
        {
            string data = Storage();
            int last;
            using (var phone = new Phone(data, "denied"))
            {
                var km = phone.Show();
                Assert.Contains("Location Services Disabled", km.Text);
                Assert.Contains("Location Services Disabled", phone.Run("tap ShowLocationButton") + phone.Run("show"));
                phone.Run("tap ShowElevationButton");
                var line = phone.Show();
                phone.Run("tap ShowMapLegendButton");
                var legend = phone.Show();
                phone.Run("tap ShowKmButton");
                var noKm = phone.Show();
                Assert.True(line.Drawn > km.Drawn && legend.Drawn > line.Drawn && noKm.Drawn < legend.Drawn);
                Assert.Equal(0, line.Overlay.GetPixel(300, 150).Alpha);
                Assert.NotEqual(0, legend.Overlay.GetPixel(300, 150).Alpha);

                phone.Run("menu Map_Types");
                Assert.Contains("Satellite,", phone.Run("tap Google Satellite (online only)") + phone.Run("show"));
                phone.Run("pan 0.05 0.02");
                last = phone.Show().Drawn;
            }
            using (var phone = new Phone(data))
            {
                // Two camera moves at the same zoom draw the elevation line as the last one before quitting did.
                phone.Run("pan 0 0");
                phone.Run("pan 0 0");
                var map = phone.Show();
                Assert.Contains("map at -34.4029,172.7017 zoom 12.3, Satellite,", map.Text);
                Assert.Equal(last, map.Drawn);
                Assert.DoesNotContain("Location Services Disabled", phone.Run("tap ShowLocationButton") + phone.Run("show"));
            }
        }

        [Fact]
        public void TapsOnAHutACampsiteAndATrackOpenTheirPages()
        {
            using var phone = new Phone(Storage());

            Assert.Contains("== Scott Point Hut (HutDetailPage)", phone.Run("tap Scott Point Hut") + phone.Run("show"));
            phone.Run("back");
            Assert.Contains("== Twilight Campsite (CampsiteDetailPage)", phone.Run("tap Twilight Campsite") + phone.Run("show"));
            phone.Run("back");
            string track = phone.Run("tap 4") + phone.Run("show");
            Assert.Contains("(TrackDetailPage)", track);
            Assert.Contains("Te Paki Stream to Hukatere", track);
            Assert.Contains("(MapPage)", phone.Run("back") + phone.Run("show"));
        }

        [Fact]
        public void SurveyMapShowsTracksAndTheCentreCrossAndWorksLikeTheMap()
        {
            using var phone = new Phone(Storage());
            phone.Run("tap ShowKmButton");

            phone.Run("menu Trail_Maintenance_Survey");
            phone.Run("tap ShowElevationButton");
            var lines = phone.Show();
            Assert.Contains("(TrailMaintenanceSurveyPage)", lines.Text);
            Assert.Contains("tracks: 1, 2, 4, 5, 6\n", lines.Text);
            phone.Run("tap ShowElevationButton");
            var cross = phone.Show();
            Assert.True(lines.Drawn > cross.Drawn);
            Assert.NotEqual(0, cross.Overlay.GetPixel(cross.Overlay.Width / 2, cross.Overlay.Height / 2 + 10).Alpha);
            Assert.Equal(0, cross.Overlay.GetPixel(cross.Overlay.Width / 2 + 100, cross.Overlay.Height / 2 + 100).Alpha);

            // The chosen map type goes back to this page, not to the map under it.
            phone.Run("menu Map_Types");
            Assert.Contains("(TrailMaintenanceSurveyPage)\n  map at -34.4529,172.6817 zoom 12.3, Terrain,", phone.Run("tap Google Terrain (online only)") + phone.Run("show"));
            Assert.Contains("(CampsiteDetailPage)", phone.Run("tap Twilight Campsite") + phone.Run("show"));
            Assert.Contains("(TrailMaintenanceSurveyPage)", phone.Run("back") + phone.Run("show"));
        }

        [Fact]
        public async Task MapViewModelAddsTracksOnceEndsLoadingAndLoadsPinsAfterAFailedLoad()
        {
            AppHost.Run("menu Sync_Data");
            AppHost.Run("menu Map");
            var service = IoC.Container.Resolve<ITrailService>();
            var camera = service.CameraPosition;
            int tracks = (await service.GetTrackPolylines_iOS_Async()).Count;
            var type = typeof(Zenvador.NormeTia.Core.App).Assembly.GetType("Zenvador.NormeTia.Core.ViewModels.MapPageViewModel");
            var vm = Activator.CreateInstance(type);
            var loading = new List<bool>();
            ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => { if (e.PropertyName == "IsBusyLoading") loading.Add((bool)type.GetProperty("IsBusyLoading").GetValue(vm)); };

            // The camera is set three times while the first track load runs.
            for (int i = 0; i < 3; i++)
                type.GetProperty("CameraPosition").SetValue(vm, camera);
            AppHost.Run("");
            Assert.Equal(tracks, ((ICollection)type.GetProperty("Polylines").GetValue(vm)).Count);
            Assert.False(loading.Last());

            // A pin load that fails while the camera is not yet known does not stop the next one.
            var map = new Map();
            type.GetProperty("Map").SetValue(vm, map);
            Func<Task> showPins = () => (Task)type.GetMethod("ShowPinsByViewAsync").Invoke(vm, new object[] { new Bounds(new Position(-35, 172), new Position(-34, 174)), 12d });
            service.CameraPosition = null;
            await Assert.ThrowsAsync<NullReferenceException>(showPins);
            service.CameraPosition = camera;
            await showPins();
            Assert.Contains(map.Pins, p => p.Label == "Scott Point Hut");
        }

        static IEnumerable<Element> All(Element e) => ((IElementController)e).LogicalChildren.SelectMany(All).Prepend(e);

        static void OnMain(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
            AppHost.Run("");
        }

        [Fact]
        public void SurveySheetStopsOncePerDragEnableNowTakesOneTapAndNewRequestUsesItsRows()
        {
            _ = AppHost.Data;
            // The stops are measured from the phone's screen height: closed 0, half h/2-60, full h-190.
            int h = (int)Device.Info.ScaledScreenSize.Height;
            Assert.Contains("Location Services Disabled", AppHost.Run("menu Trail_Maintenance_Survey") + AppHost.Run("show"));
            var page = ((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
            var sheet = All(page).OfType<Grid>().Single(g => g.GestureRecognizers.Any());
            var pan = (IPanGestureController)sheet.GestureRecognizers.Single();
            void Drag(params double[] totals)
            {
                foreach (double y in totals)
                    OnMain(() => pan.SendPan(sheet, 0, y, 1));
                OnMain(() => pan.SendPanCompleted(sheet, 1));
            }
            Assert.Equal(-(h / 2 - 60), sheet.TranslationY);
            // Up and back past the start: the sheet goes up to full once, as it followed the finger.
            Drag(-10, -50, 10);
            Assert.Equal(-(h - 190), sheet.TranslationY);
            // The next drag takes no direction from a 1-unit twitch: down from full stops at half.
            Drag(-1, 200);
            Assert.Equal(-(h / 2 - 60), sheet.TranslationY);

            var rows = All(page).OfType<Grid>().Single(g => g.RowDefinitions.Count == 3);
            // Track labels, separator and scroll each in their own row: 40 high, 10 high, the rest.
            Assert.Equal(new[] { 0, 40 + rows.RowSpacing, 50 + 2 * rows.RowSpacing }, rows.Children.Select(c => c.Y));
            var enable = All(page).OfType<Label>().Single(l => l.Text == "Enable Now");
            // One tap, as the phone gives it to the recognizers that ask for one.
            OnMain(() => enable.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList().ForEach(g => g.SendTapped(enable)));
            Assert.DoesNotContain("Location Services Disabled", AppHost.Run("show"));
            AppHost.Run("menu Map");
        }

        [Theory]
        [InlineData(12, "Water", false, true)]
        [InlineData(11.5, "KM", false, true)]
        [InlineData(11, "KM", false, false)]
        [InlineData(9, "Water", false, false)]
        [InlineData(9, "Hut", false, true)]
        [InlineData(8, "Hut", false, false)]
        [InlineData(15, "Campsite", true, false)]
        public void PinShowsByZoomUnlessItsSettingIsOff(double zoom, string pinType, bool settingOff, bool shown)
        {
            var type = typeof(Zenvador.NormeTia.Core.App).Assembly.GetType("Zenvador.NormeTia.Core.ViewModels.MapPageViewModel");
            var showPin = type.GetMethod("ShowPin", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.Equal(shown, showPin.Invoke(RuntimeHelpers.GetUninitializedObject(type), new object[] { zoom, pinType, settingOff }));
        }
    }
}
