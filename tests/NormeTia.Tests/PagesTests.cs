/*
 * Drives the app's pages through AppHost.Run console commands (menu, tap, type, show, back) on
 * data synced once, then checks both the printed output and the live page tree and view models.
 * Run makes sure the sync has happened before any command, All walks the logical tree of the
 * flyout's current page, and One picks the single element of a type in it. OnMain queues work on
 * the main thread and then runs an empty command before the test goes on. Raise fires the chart's
 * private event delegates. Most tests end by going back or opening the map, so the next test
 * starts from the map page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Syncfusion.SfChart.XForms;
using Udara.Plugin.XFColorPickerControl;
using Xamarin.Forms;
using Xunit;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Views;
using Zenvador.NormeTia.Core.Views.CustomControls;

namespace NormeTia.Tests
{
    // The lists, detail and menu pages on the synced seed data, from the console.
    public class PagesTests
    {
        /// <summary>
        /// Static and lazy, so the sync and the return to the map run once per process, on first
        /// use; the output is kept but the callers here do not read it.
        /// </summary>
        static readonly Lazy<string> Synced = new Lazy<string>(() => AppHost.Run("menu Sync_Data") + AppHost.Run("menu Map"));

        /// <summary>
        /// Forces the one-time sync before each command and joins the outputs of all the commands.
        /// </summary>
        static string Run(params string[] commands) => string.Concat(commands.Select(c => { _ = Synced.Value; return AppHost.Run(c); }));

        /// <summary>
        /// Throws an invalid cast if the main page is not a FlyoutPage whose Detail is a
        /// NavigationPage.
        /// </summary>
        static NavigationPage Nav => (NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail;

        /// <summary>
        /// Depth-first walk: each element comes before its logical children, found by recursing
        /// through LogicalChildren.
        /// </summary>
        static IEnumerable<Element> All(Element e) => ((IElementController)e).LogicalChildren.SelectMany(All).Prepend(e);

        /// <summary>
        /// Single throws on zero matches or on more than one, so a call here also checks that a
        /// control is not duplicated.
        /// </summary>
        static T One<T>() => All(Nav.CurrentPage).OfType<T>().Single();

        static void OnMain(Action action)
        {
            // BeginInvokeOnMainThread only queues the action. Callers rely on the empty console
            // command that follows to let it run before their next check.
            Device.BeginInvokeOnMainThread(action);
            AppHost.Run("");
        }

        // The web view shows the document, and the head ships it.
        static void AssertOpens(string document, string shown)
        {
            // The output must name the detail page and show the web view loading the viewer with
            // this document. The file must also exist under the test output's Assets/Files folder.
            Assert.Contains("(TrailNotesDetailPage)", shown);
            Assert.Contains("[web] file:///android_asset/pdfjs/web/viewer.html?file=file:///android_asset/Files/" + document + "\n", shown);
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", "Files", document)), document);
        }

        /// <summary>
        /// LengthKm is derived as to minus from, for example 5 to 7 gives 2.
        /// </summary>
        static TrackItem Section(string walk, decimal from, decimal to, bool hazard = false) =>
            new TrackItem { WalkId = walk, FromKm = from, ToKm = to, LengthKm = to - from, HazardZone = hazard };

        [Fact]
        public async Task TrackSections_GroupByWalk_NoHazardZones()
        {
            _ = AppHost.Data;
            var service = new TrailService();
            // Walk A has sections 0–5, a 5–7 hazard and 7–10, so its range is 0 to 10 and its
            // total is 5 + 3 = 8 with the hazard left out. The walk whose only section is a hazard
            // gives no row at all.
            service.TrackItems.AddRange(new[] { Section("A", 0, 5), Section("A", 5, 7, true), Section("A", 7, 10), Section("Stream", 10, 12, true), Section("B", 12, 20) });

            var rows = await service.GetTrackSections();

            Assert.Equal(new[] { "A", "B" }, rows.Select(r => r.TrackName));
            // Matches the exact text, including three spaces on each side of the dash and the
            // trailing space, so any change to the format breaks this.
            Assert.Equal("0 to 10Km   -   8 Total Km ", rows[0].KmText);
        }

        [Fact]
        public void TrackList_ThenDetail_ShowsWalkSectionsElevationNotesComments()
        {
            string list = Run("menu Track_List", "show");
            Assert.Contains("- Ninety Mile Beach | Ninety Mile Beach, Far North, Northland | 20.9 to 99.6Km   -   78.7 Total Km\n", list);
            // A name that appears as a section of a walk does not get its own row in the list.
            Assert.DoesNotContain("Te Paki Stream", list);

            string detail = Run("tap Ninety Mile Beach", "show");
            Assert.Contains("== Ninety Mile Beach - 78.7Km (TrackDetailPage)", detail);
            Assert.Contains("- Te Paki Stream to Hukatere | Km 20.9 to 58.5   -   37.6 Total Km | Walking track\n  - Hukatere to", detail);
            Assert.Contains("file=file:///android_asset/Files/Northland-trail-notes.pdf", detail);
            var vm = (TrackDetailPageViewModel)Nav.CurrentPage.BindingContext;
            // The chart's elevations are the sections' location elevations, joined in section
            // order.
            Assert.Equal(vm.TrackItems.SelectMany(t => t.Locations.Select(l => l.Elevation)), vm.ViewModel.Data.Select(p => p.Elevation));
            var (first, second) = (vm.TrackItems[0].Locations[0], vm.TrackItems[0].Locations[1]);
            // The second chart point's KM is the section's start km, 20.9, plus the Haversine
            // distance between its first two locations, so distances build up from FromKm. The
            // values must match to 9 decimals.
            Assert.Equal(20.9 + Haversine.Calculate(first.Lat, first.Lng, second.Lat, second.Lng), vm.ViewModel.Data[1].KM, 9);
            Assert.Equal(2, One<Map>().Polylines.Count);
            Assert.Equal(Constants.EntityType.Track, One<CommentControl>().EntityType);

            Assert.Equal(new[] { "Northland trail notes PDF", "Auckland trail notes PDF" }, vm.PDFItems.Select(p => p.Name));
            // The tap runs on the main thread and opens the second document.
            OnMain(() => vm.PDFItems[1].TapCommand.Execute(""));
            AssertOpens("SubNotes/Auckland-trail-notes.pdf", Run("show"));
            Assert.Contains("(TrackDetailPage)", Run("back", "show"));
            // Returning to the detail page must not add PDF items or polylines again.
            Assert.Equal((2, 2), (vm.PDFItems.Count, One<Map>().Polylines.Count));
            Assert.Contains("(MapPage)", Run("back", "back", "show"));
        }

        [Fact]
        public void TrailStatus_LiveStatuses_DetailWithoutHtml_DownloadLatestSyncs()
        {
            string list = Run("menu Track_Status", "show");
            Assert.Contains("  Refreshed ", list);
            Assert.Contains("- Te Paki Stream | 2024-01-10 until 2024-12-31\n  - Herekino Forest Track | 2024-03-01 until 2024-09-30\n", list);
            // The status list leaves out a place for which the test expects no live status.
            Assert.DoesNotContain("Cape Reinga", list);

            string detail = Run("tap Te Paki Stream", "show");
            Assert.Contains("  Deep quicksand at the Te Paki Stream mouth after rain.\n", detail);
            // The detail lines are matched as plain text, one per line and indented by two spaces.
            Assert.Contains("  Cross at low tide.Keep close to the sea.\n", detail);

            // Download Latest Info on the status page runs a sync that ends with the done message.
            Assert.Contains("Done Downloading Data...", Run("back", "tap Download Latest Info", "show"));
            Run("menu Map");
        }

        [Fact]
        public void TrailNotesAndLibrary_OpenTheirDocuments_ARepeatTapWaitsForTheList()
        {
            string list = Run("menu Trail_Notes", "show");
            Assert.Contains("North Island\n  - Northland\n", list);
            Assert.Contains("South Island\n  - Marlborough", list);
            AssertOpens("Otago-trail-notes.pdf", Run("tap Otago", "show"));
            Run("back");

            // Takes the first note row's binding context from the first ListView; the later check
            // shows this is the Northland note.
            var note = (TrailNoteItem)((ITemplatedItemsView<Cell>)All(Nav.CurrentPage).OfType<ListView>().First()).TemplatedItems[0].BindingContext;
            int depth = Nav.Navigation.NavigationStack.Count;
            // Two taps queued in one main-thread action must push only one page, one level deeper
            // than before.
            OnMain(() => { note.TapCommand.Execute(""); note.TapCommand.Execute(""); });
            Assert.Equal(depth + 1, Nav.Navigation.NavigationStack.Count);
            Run("back");
            // Once the list is showing again, a single tap opens the document as usual.
            OnMain(() => note.TapCommand.Execute(""));
            AssertOpens("Northland-trail-notes.pdf", Run("show"));

            Run("menu Library");
            AssertOpens("Library/TA-etiquette-and-camping.pdf", Run("tap TA Etiquette", "show"));
            Assert.Contains("[browser] https://www.youtube.com/watch?v=LOQu48fkJ8M\n", Run("back", "tap Be River Safe Video"));
            Run("menu Map");
        }

        /// <summary>
        /// Creates the event args, sets each named property by reflection and then invokes the
        /// chart's private delegate field named name on the main thread. It returns the args so a
        /// caller can read Cancel. If that field holds no handler, GetValue returns null and the
        /// invoke throws.
        /// </summary>
        static T Raise<T>(SfChart chart, string name, params (string, object)[] values) where T : EventArgs, new()
        {
            var args = new T();
            foreach (var (property, value) in values)
                typeof(T).GetProperty(property).SetValue(args, value);
            OnMain(() => ((Delegate)typeof(SfChart).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart)).DynamicInvoke(chart, args));
            return args;
        }

        [Fact]
        public void ElevationProfile_PointsInTrailOrder_SliderAndChartEventsSetTheRange()
        {
            Run("menu Elevation_Profile");
            var vm = (ElevationProfilePageViewModel)Nav.CurrentPage.BindingContext;
            var km = vm.Data.Select(p => p.KM).ToList();
            // The elevation points must come sorted by km.
            Assert.Equal(km.OrderBy(k => k), km);
            // The elevation profile leaves out points between km 10.5 and 20.9.
            Assert.DoesNotContain(km, k => k > 10.5 && k < 20.9);
            var (slider, chart) = (One<Slider>(), One<SfChart>());

            OnMain(() => slider.Value = 100);
            // A slider value of 100 selects the points from km 50 to 150, that is the value ± 50.
            Assert.Equal(km.Where(k => k >= 50 && k <= 150), vm.SubSetData.Select(p => p.KM));
            Assert.Equal(75 / 3300.0, chart.PrimaryAxis.ZoomPosition, 9);

            Raise<ChartScrollEventArgs>(chart, "Scroll", ("ZoomPosition", 0.01));
            // The checks fit one rule: position × 3300 + 25 gives the slider value. Here 0.01 ×
            // 3300 = 33 and 33 + 25 = 58, and in reverse a slider value of 100 gave (100 − 25) /
            // 3300 = 75/3300. The window is then 58 ± 50.
            Assert.Equal(58, slider.Value, 9);
            Assert.Equal(km.Where(k => k >= 8 && k <= 108), vm.SubSetData.Select(p => p.KM));
            // Zoom deltas are cancelled, so a pinch does not change the axis until the zoom ends.
            Assert.True(Raise<ChartZoomDeltaEventArgs>(chart, "ZoomDelta", ("Axis", chart.PrimaryAxis), ("CurrentZoomFactor", 0.5)).Cancel);
            Raise<ChartZoomEventArgs>(chart, "ZoomEnd", ("Axis", chart.PrimaryAxis), ("CurrentZoomFactor", 0.5));
            // Compared as an exact double, not within a tolerance.
            Assert.Equal(0.016611, chart.PrimaryAxis.ZoomFactor);
            // Ending the zoom leaves the position at 33/3300, where the scroll put it.
            Assert.Equal(33 / 3300.0, chart.PrimaryAxis.ZoomPosition, 9);

            // Leaving the page and coming back must keep the same data and must not add a second
            // series, chart behavior or slider.
            Run("menu Feedback", "back");
            Assert.Equal(km, vm.Data.Select(p => p.KM));
            Assert.Single(One<SfChart>().Series);
            Assert.Single(One<SfChart>().ChartBehaviors);
            One<Slider>();
            Run("back");
        }

        [Fact]
        public void Settings_LoadStoredValues_SaveOnClose_AndTheMapHidesHuts()
        {
            var store = new AppSettingsStore();
            // Keeps the stored values so they can be put back at the end.
            var (size, position) = (store.PathSize, store.PathColorPosition);
            (store.PathSize, store.PathColorPosition) = (6, "0.2:0.3");
            string shown = Run("menu Map_Markers", "show");
            Assert.Contains("pickerPathSize: 6\n", shown);
            // The part after the colon in "0.2:0.3" is the one that sets the picker's Y position.
            Assert.Equal(0.3, One<ColorPicker>().PointerRingPositionYUnits);

            // Tapping Show Huts turns huts off, and both changes are saved when the page closes
            // with back.
            Assert.Contains("(MapPage)", Run("tap Show Huts", "type pickerPathSize 9", "back", "show"));
            Assert.False(store.ShowHutMarker);
            Assert.Equal(9, store.PathSize);
            // The colour position was not touched on the page, so it keeps the value stored before
            // it opened.
            Assert.Equal("0.2:0.3", store.PathColorPosition);
            // No visible pin with a label ending in " Hut" may remain on the map.
            Assert.DoesNotContain(One<Map>().Pins, p => p.IsVisible && p.Label.EndsWith(" Hut"));
            // A second tap turns huts back on.
            Run("menu Map_Markers", "tap Show Huts", "back");
            Assert.True(store.ShowHutMarker);
            (store.PathSize, store.PathColorPosition) = (size, position);
        }

        [Fact]
        public async Task MapTypes_TapSetsTheMap_NzTopoWithoutAPackOpensOfflineMaps()
        {
            var props = Application.Current.Properties;
            // Falls back to GoogleStreet when no map type has been stored yet.
            string before = props.TryGetValue("Map_LastTileCode", out var code) ? (string)code : "GoogleStreet";
            Assert.Contains(", Satellite, ", Run("menu Map_Types", "tap Google Satellite (online only)", "show"));
            Assert.Equal("GoogleSatellite", props["Map_LastTileCode"]);

            // The result depends on whether any pack, from any earlier test, is stored as
            // Downloaded.
            bool downloaded = (await AppService.UserDatabase.GetAllDownloadStatusEntityAsync()).Any(s => s.Status == "Downloaded");
            // With a downloaded pack, NZ Topo opens the map; with none, it opens the offline maps
            // page.
            Assert.Contains(downloaded ? "(MapPage)" : "(DownloadOfflineMapsPage)", Run("menu Map_Types", "tap NZ Topo", "show"));
            // Puts the earlier map type back by tapping its description. Single throws if the
            // stored code has no entry among the map types.
            Run("menu Map_Types", "tap " + IoC.Container.Resolve<ITrailService>().GetMapTypes().Single(m => m.SelectedMapType == before).MapDescription, "menu Map");
        }

        [Fact]
        public async Task Feedback_SavesCommentWithLocation_TaRegistrationOpensTheSite()
        {
            // The Guid makes the comment unique, since the database keeps rows between runs.
            string text = Guid.NewGuid().ToString();
            Run("menu Feedback", "type Email Address walker@example.org", "type Comment " + text);
            // A locked database stores nothing: the page says so and keeps the typed text.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(AppHost.Data, "files", "userdb.db3")))
            {
                // An exclusive transaction on a second connection locks the database file.
                // Disposing the connection at the end of the using block rolls it back and
                // releases the lock.
                db.Execute("BEGIN EXCLUSIVE");
                // Sending while the lock is held shows Comment Not Saved and keeps both typed
                // fields.
                Assert.Contains("  Comment Not Saved\n  Email Address\n  Email Address: walker@example.org\n  Comment\n  Comment: " + text + "\n", Run("tap Send", "show"));
            }
            string sent = Run("tap Send", "show");
            // Once the lock is gone, the same Send saves the comment and clears both fields.
            Assert.Contains("  Comment Saved\n  Email Address\n  Email Address: \n  Comment\n  Comment: \n", sent);
            var saved = (await AppService.UserDatabase.GetAllUserCommentEntityByProcessedStatusAsync(false)).Single(c => c.CommentMessage == text);
            // Only the first two characters of the stored location field are checked.
            Assert.Equal(("walker@example.org", "Android", "OK"), (saved.EmailAddress, saved.DevicePlatform, saved.L_Loc[..2]));

            // Taken before the tap, so only an event logged by this run can match.
            var start = DateTime.UtcNow;
            Assert.Contains("[browser] https://www.teararoa.org.nz/before-you-go/trail-registration/\n", Run("back", "menu TA_Registration", "tap Begin Registration"));
            // The button click must be logged as an unprocessed user event created at or after the
            // start time.
            Assert.Contains(await AppService.UserDatabase.GetAllUserEventEntityByProcessedStatusAsync(false), e => e.EventType == "TaRegistrationPage_Start_ButtonClicked" && e.CreatedAt >= start);
            Run("back");
        }

        [Fact]
        public async Task HutAndCampsiteDetail_ShowTheAssetsRecordAndComments()
        {
            // The database is read before any Run call, so the one-time sync is forced here.
            _ = Synced.Value;
            var hut = (await AppService.Database.GetAllLocalDocHutEntityAsync()).First();
            var campsite = (await AppService.Database.GetAllLocalDocCampsiteEntityAsync()).First();
            // The detail pages are pushed directly by asset id, not reached through a tap.
            OnMain(() => Nav.PushAsync(new HutDetailPage(hut.AssetId)));
            Assert.Contains($"== {hut.Name} (HutDetailPage)\n  Introduction\n  {hut.Introduction}\n", Run("show"));
            // The comment control is keyed by the hut's PkId, not by its AssetId.
            Assert.Equal(hut.PkId, One<CommentControl>().EntityId);
            Run("back");
            OnMain(() => Nav.PushAsync(new CampsiteDetailPage(campsite.AssetId)));
            Assert.Contains($"== {campsite.Name} (CampsiteDetailPage)\n  Introduction\n  {campsite.Introduction}\n", Run("show"));
            Assert.Equal(Constants.EntityType.Campsite, One<CommentControl>().EntityType);
            Run("back");

            var unknown = new HutDetailPageViewModel(-1);
            // An asset id with no record still loads without throwing and leaves the item's Name
            // null.
            await unknown.OnAppearing();
            Assert.Null(unknown.Item.Name);
        }
    }
}
