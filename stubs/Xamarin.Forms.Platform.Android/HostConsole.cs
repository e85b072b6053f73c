// Stand-in for the Android system and the phone's screen: starts the app's launcher activity as Android
// does, sends pages Appearing/Disappearing as the screen shows and hides them, lays them out at the
// phone's size, and takes the place of the touch screen with a console (one command a line):
//   menu <Param> | tap <name or text> | type <field> <text or number> | back | pan <dlat> <dlon> | zoom <level> | show | quit
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms.GoogleMaps;

namespace Xamarin.Forms.Platform.Android
{
    public static class HostConsole
    {
        const string Commands = "menu <Param> | tap <name> | type <field> <text> | back | pan <dlat> <dlon> | zoom <level> | show | quit";
        internal static bool Quit;
        static readonly object Gate = new object();
        static Capture _out;
        static FormsAppCompatActivity _activity;
        // What the screen shows once the work a command started has settled.
        static Action _settled;

        static Application App => _activity.Application;

        public static void Main(string[] args)
        {
            Start(Assembly.GetEntryAssembly());
            Console.WriteLine(Commands);
            string line;
            while (!Quit && (line = Prompt()) != null)
                Run(line);
            // Closing the console leaves the app as leaving it on the phone would.
            if (!Quit)
                Run("quit");
        }

        static string Prompt()
        {
            Console.Write("> ");
            return Console.ReadLine();
        }

        /// <summary>Starts the [Activity(MainLauncher = true)] activity of the app's assembly, as Android starts an app.</summary>
        public static void Start(Assembly app)
        {
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Preload(app, new HashSet<string>());
            Console.SetOut(_out = new Capture(Console.Out));
            new MainLooper();
            int busy = PoolBusy();
            MainLooper.Current.Send(_ =>
            {
                _activity = (FormsAppCompatActivity)Activator.CreateInstance(launcher);
                FormsAppCompatActivity.Launch(_activity);
                App.DescendantAdded += (s, e) => Enable(e.Element);
                Enable(App.MainPage);
                foreach (var nav in App.MainPage.Descendants().Prepend(App.MainPage).OfType<NavigationPage>())
                {
                    nav.Pushed += (s, e) => Show(nav.Navigation.NavigationStack.Reverse().Skip(1).Take(1).ToList(), e.Page);
                    nav.Popped += (s, e) => Show(new[] { e.Page }, nav.CurrentPage);
                    nav.PoppedToRoot += (s, e) => Show(((PoppedToRootEventArgs)e).PoppedPages, nav.RootPage);
                }
                // The screen shows the app once it has started.
                Show(Enumerable.Empty<Page>(), App.MainPage);
            }, null);
            Settle(busy);
        }

        /// <summary>Xamarin.Android loads all of an app's assemblies as it starts, so their [assembly: Dependency] services are found.</summary>
        static void Preload(Assembly assembly, HashSet<string> loaded)
        {
            foreach (var name in assembly.GetReferencedAssemblies().Where(n => loaded.Add(n.Name)))
            {
                try
                {
                    Preload(Assembly.Load(name), loaded);
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        /// <summary>Runs one console command, waits until the work it started has settled, and returns what was printed meanwhile.</summary>
        public static string Run(string command)
        {
            lock (Gate)
            {
                _out.Start();
                try
                {
                    int busy = PoolBusy();
                    MainLooper.Current.Send(_ => Execute(command.Trim()), null);
                    Settle(busy);
                    _settled?.Invoke();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[error] " + ex.Message);
                }
                _settled = null;
                return _out.Stop();
            }
        }

        static void Execute(string command)
        {
            var words = command.Split(' ', 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "":
                    break;
                case "menu":
                    var row = Walk(((FlyoutPage)App.MainPage).Flyout).OfType<View>()
                        .FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.CommandParameter as string == arg));
                    if (row == null)
                        Console.WriteLine("no menu row " + arg);
                    else
                        Tap(row);
                    break;
                case "tap":
                    TapNamed(arg);
                    break;
                case "type":
                    // The field's name may have spaces: the longest start of the line that names a field is taken.
                    var parts = arg.Split(' ');
                    Func<Element, bool> isField = e => e is InputView || e is Picker || e is Slider;
                    var n = Enumerable.Range(1, parts.Length).Reverse().FirstOrDefault(k => Find(string.Join(" ", parts.Take(k)), isField, FieldLabel) != null);
                    var field = n == 0 ? null : Find(string.Join(" ", parts.Take(n)), isField, FieldLabel);
                    string text = string.Join(" ", parts.Skip(n));
                    if (field is InputView input)
                        input.Text = text;
                    else if (field is Picker picker)
                        picker.SelectedIndex = picker.Items.IndexOf(text);
                    else if (field is Slider slider)
                        slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    else
                        Console.WriteLine("no field " + arg);
                    break;
                case "back":
                    if (!App.MainPage.SendBackButtonPressed())
                        Console.WriteLine("(at the first page: back would close the app)");
                    break;
                case "pan":
                case "zoom":
                    var map = Walk(CurrentPage()).OfType<Map>().FirstOrDefault();
                    var d = arg.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    if (map == null)
                        Console.WriteLine("no map here");
                    else if (words[0] == "pan")
                        map.MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(map.CameraPosition.Target.Latitude + d[0], map.CameraPosition.Target.Longitude + d[1]), map.CameraPosition.Zoom));
                    else
                        map.MoveCamera(CameraUpdateFactory.NewPositionZoom(map.CameraPosition.Target, d[0]));
                    break;
                case "show":
                    Describe(CurrentPage());
                    break;
                case "quit":
                    FormsAppCompatActivity.Finish(_activity);
                    // The finished activity's views leave the window, and the pages on it disappear.
                    foreach (var page in Shown(App.MainPage))
                        page.SendDisappearing();
                    Quit = true;
                    break;
                default:
                    Console.WriteLine("commands: " + Commands);
                    break;
            }
        }

        /// <summary>Thread-pool threads running work now (the app's, and whatever the process ran before).</summary>
        static int PoolBusy()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        /// <summary>
        /// Waits until the app is quiet: for half a second (at most a minute) nothing queued or run on the
        /// main thread, no thread-pool work waiting and no more pool threads busy than before the command.
        /// </summary>
        static void Settle(int busyBefore)
        {
            var watch = Stopwatch.StartNew();
            long activity = -1;
            var quietSince = watch.Elapsed;
            while (watch.Elapsed < TimeSpan.FromMinutes(1) && watch.Elapsed - quietSince < TimeSpan.FromMilliseconds(500))
            {
                Thread.Sleep(25);
                if (MainLooper.Current.Busy || ThreadPool.PendingWorkItemCount > 0 || PoolBusy() > busyBefore
                    || activity != (activity = MainLooper.Current.LastActivity))
                    quietSince = watch.Elapsed;
            }
        }

        /// <summary>What creating renderers does for a shown element and everything under it.</summary>
        static void Enable(Element element)
        {
            foreach (var v in element.Descendants().Prepend(element).OfType<VisualElement>())
                v.IsPlatformEnabled = true;
        }

        /// <summary>The screen changes from one page to another: the old one disappears, the new one is laid out and appears.</summary>
        static void Show(IEnumerable<Page> from, Page to) => Device.BeginInvokeOnMainThread(() =>
        {
            foreach (var page in from)
                page.SendDisappearing();
            foreach (var page in to.Descendants().Prepend(to).OfType<Page>())
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            foreach (var page in Shown(to))
                page.SendAppearing();
        });

        /// <summary>A page and, for a flyout page, the two pages it shows (a navigation page passes it on to its top page).</summary>
        static IEnumerable<Page> Shown(Page page) => page is FlyoutPage f ? new[] { page, f.Flyout, f.Detail } : new[] { page };

        static Page CurrentPage()
        {
            Page page = App.MainPage;
            while (page is FlyoutPage || page is NavigationPage)
                page = page is FlyoutPage f ? f.Detail : ((NavigationPage)page).CurrentPage;
            return page;
        }

        /// <summary>The elements of a page as the screen has them, list rows included; hidden parts left out.</summary>
        static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement v && !v.IsVisible)
                yield break;
            yield return element;
            var children = element is ListView list ? Rows(list) : ((IElementController)element).LogicalChildren;
            foreach (var child in children.ToList())
                foreach (var e in Walk(child))
                    yield return e;
        }

        static IEnumerable<Element> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
                return items;
            return Enumerable.Range(0, items.Count).SelectMany(g => ((IEnumerable<Cell>)items.GetGroup(g)).Prepend(items.GetGroup(g).HeaderContent)).Where(c => c != null);
        }

        /// <summary>The names the page's code gives its elements (x:Name fields, or fields a page built in code assigns).</summary>
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            foreach (var owner in Walk(page).Where(e => e.GetType().Assembly != typeof(Element).Assembly))
                foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.GetValue(owner) is Element e && !names.ContainsKey(e))
                        names[e] = f.Name;
            return names;
        }

        static string Text(Element e)
        {
            string text = e is Label l ? l.Text ?? l.FormattedText?.ToString() : e is Button b ? b.Text : (e as TextCell)?.Text;
            // Icon glyphs of the icon font are not text a person reads.
            return string.IsNullOrWhiteSpace(text) || text.All(c => c >= '\uE000' && c <= '\uF8FF') ? null : text.Trim();
        }

        /// <summary>What names a field for a person: the label just before it, or else its placeholder (a slider is "slider").</summary>
        static string FieldLabel(Element field)
        {
            var siblings = (field.Parent as Layout<View>)?.Children;
            int i = siblings?.IndexOf((View)field) ?? -1;
            return (i > 0 ? Text(siblings[i - 1]) : null) ?? (field as Entry)?.Placeholder ?? (field as Editor)?.Placeholder ?? (field as Picker)?.Title ?? (field is Slider ? "slider" : null);
        }

        /// <summary>A visible element of the current page by its name, or else by its text (or the label given).</summary>
        static Element Find(string name, Func<Element, bool> kind, Func<Element, string> label = null)
        {
            var page = CurrentPage();
            var named = Names(page).Where(n => n.Value == name && kind(n.Key)).Select(n => n.Key);
            return named.Concat(Walk(page).Where(e => kind(e) && string.Equals(label?.Invoke(e) ?? Text(e), name, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(e => Walk(page).Contains(e));
        }

        static void TapNamed(string name)
        {
            var element = Find(name, e => true);
            if (element != null)
            {
                Tap(element);
                return;
            }
            foreach (var map in Walk(CurrentPage()).OfType<Map>())
            {
                var pin = map.Pins.Where(p => p.IsVisible).FirstOrDefault(p => p.Label == name);
                if (pin != null)
                {
                    // A tap no handler handles opens the pin's info window, as the map does by default.
                    var args = map.SendPinClicked(pin);
                    _settled = () =>
                    {
                        if (!args.Handled)
                            Console.WriteLine("  [info window] " + string.Join(" | ", new[] { pin.Label, pin.Address }.Where(t => !string.IsNullOrEmpty(t))));
                    };
                    return;
                }
                var line = map.Polylines.Concat(map.Tracks ?? new List<Polyline>()).FirstOrDefault(p => p.Tag?.ToString() == name);
                if (line != null)
                {
                    line.SendTap();
                    return;
                }
            }
            Console.WriteLine("nothing to tap named " + name);
        }

        /// <summary>A tap lands on the element and goes to the nearest thing above it that takes taps.</summary>
        static void Tap(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is Button button)
                {
                    button.SendClicked();
                    return;
                }
                // A switch takes the taps of the row it stands in.
                var toggles = e is Switch toggle ? new[] { toggle } : (e as Layout<View>)?.Children.OfType<Switch>().ToArray();
                if (toggles?.Length == 1)
                {
                    toggles[0].IsToggled = !toggles[0].IsToggled;
                    return;
                }
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().OrderBy(g => g.NumberOfTapsRequired).FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    if (!list.IsGroupingEnabled)
                        list.NotifyRowTapped(items.IndexOf(cell), cell);
                    else
                    {
                        int group = Enumerable.Range(0, items.Count).First(g => items.GetGroup(g).IndexOf(cell) >= 0);
                        list.NotifyRowTapped(group, items.GetGroup(group).IndexOf(cell), cell);
                    }
                    return;
                }
            }
            Console.WriteLine("(the tap did nothing)");
        }

        /// <summary>Prints the page as a person would read it; a map's overlay is written to a PNG file.</summary>
        static void Describe(Page page)
        {
            var sb = new StringBuilder($"== {page.Title} ({page.GetType().Name})\n");
            Describe(page, Names(page), sb);
            Console.Write(sb.ToString());
        }

        static void Describe(Element e, Dictionary<Element, string> names, StringBuilder sb)
        {
            if (e is VisualElement visual && !visual.IsVisible)
                return;
            string name = names.TryGetValue(e, out var n) ? n : null;
            if (e is ListView list)
            {
                foreach (var row in Rows(list))
                    sb.Append("  - " + string.Join(" | ", Walk(row).Select(Text).Where(t => t != null)) + "\n");
                return;
            }
            if (e is InputView input)
                sb.Append($"  {name ?? FieldLabel(e)}: {input.Text}\n");
            else if (e is Picker picker)
                sb.Append($"  {name ?? FieldLabel(e)}: {picker.SelectedItem}\n");
            else if (e is Slider slider)
                sb.Append(FormattableString.Invariant($"  {FieldLabel(e)}: {slider.Value:0.##}\n"));
            else if (e is SfChart chart)
                foreach (var series in chart.Series)
                    sb.Append(Plot(series, chart.PrimaryAxis));
            else if (e is Switch toggle)
                sb.Append($"  {name ?? "switch"}: {(toggle.IsToggled ? "on" : "off")}\n");
            else if (e is Button)
                sb.Append($"  [{Text(e) ?? name}]\n");
            else if (Text(e) != null)
                sb.Append($"  {Text(e)}\n");
            else if (name != null && e is View view && view.GestureRecognizers.Count > 0)
                sb.Append($"  [{name}]\n");
            else if (e is WebView web && web.Source is UrlWebViewSource page)
                sb.Append($"  [web] {page.Url}\n");
            else if (e is Map map)
                sb.Append(FormattableString.Invariant($"  map at {map.CameraPosition.Target.Latitude:0.####},{map.CameraPosition.Target.Longitude:0.####} zoom {map.CameraPosition.Zoom:0.#}, {map.MapType}, tile layers {map.TileLayers.Count}\n")
                    + $"  pins: {string.Join(", ", map.Pins.Where(p => p.IsVisible).Select(p => p.Label))}\n"
                    + $"  tracks: {string.Join(", ", (map.Tracks ?? map.Polylines.ToList()).Select(p => p.Tag ?? $"line of {p.Positions.Count} points"))}\n"
                    + $"  km markers: {map.PinsKM?.Count ?? 0}\n"
                    + string.Concat(map.TileLayers.Select(layer => TileUnderCamera(map, layer))));
            else if (e is SKCanvasView canvas && canvas.LastImage != null)
            {
                string file = Path.Combine(Environment.GetEnvironmentVariable("NORMETIA_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NormeTia"), "screens", CurrentPage().GetType().Name + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var data = canvas.LastImage.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = File.Create(file))
                    data.SaveTo(stream);
                sb.Append($"  [screen] {file}\n");
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Describe(child, names, sb);
        }

        /// <summary>
        /// A chart series as one line: the points in the window its x axis shows (the axis range's
        /// ZoomFactor share, from ZoomPosition), read as the chart reads them, and their ranges.
        /// </summary>
        static string Plot(ChartSeries series, ChartAxis xAxis)
        {
            Func<object, string, double> read = (item, path) => Convert.ToDouble(item.GetType().GetProperty(path).GetValue(item), CultureInfo.InvariantCulture);
            var points = (series.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Select(i => (x: read(i, series.XBindingPath), y: read(i, series.YBindingPath))).ToList();
            if (xAxis is NumericalAxis axis && axis.Minimum.HasValue && axis.Maximum.HasValue)
            {
                double span = axis.Maximum.Value - axis.Minimum.Value, from = axis.Minimum.Value + axis.ZoomPosition * span;
                points = points.Where(p => p.x >= from && p.x <= from + axis.ZoomFactor * span).ToList();
            }
            return points.Count == 0 ? "  chart: 0 points\n"
                : FormattableString.Invariant($"  chart: {points.Count} points, {series.XBindingPath} {points.Min(p => p.x):0.0}-{points.Max(p => p.x):0.0}, {series.YBindingPath} {points.Min(p => p.y):0}-{points.Max(p => p.y):0}\n");
        }

        /// <summary>The tile under the camera centre at the camera's zoom, asked of the layer as the map asks it when it draws.</summary>
        static string TileUnderCamera(Map map, TileLayer layer)
        {
            var target = map.CameraPosition.Target;
            int z = (int)map.CameraPosition.Zoom, n = 1 << z;
            double lat = target.Latitude * Math.PI / 180;
            int x = Math.Clamp((int)((target.Longitude + 180) / 360 * n), 0, n - 1);
            int y = Math.Clamp((int)((1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * n), 0, n - 1);
            // The map asks for tiles off the main thread.
            string tile = layer.MakeTileUri != null ? layer.MakeTileUri(x, y, z)?.ToString()
                : Task.Run(() => layer.TileImageAsync(x, y, z)).Result is byte[] image ? image.Length + " bytes" : "none";
            return $"  tile {z}/{x}/{y}: {tile ?? "none"}\n";
        }

        /// <summary>Standard output that also keeps, while a command runs, what is printed for Run to return.</summary>
        sealed class Capture : TextWriter
        {
            readonly TextWriter _inner;
            StringBuilder _kept;

            public Capture(TextWriter inner) => _inner = inner;

            public override Encoding Encoding => _inner.Encoding;

            public override void Write(char value)
            {
                lock (this)
                {
                    _inner.Write(value);
                    _kept?.Append(value);
                }
            }

            public override void Write(string value)
            {
                lock (this)
                {
                    _inner.Write(value);
                    _kept?.Append(value);
                }
            }

            public override void Flush() => _inner.Flush();

            public void Start()
            {
                lock (this)
                    _kept = new StringBuilder();
            }

            public string Stop()
            {
                lock (this)
                {
                    var text = _kept.ToString();
                    _kept = null;
                    return text;
                }
            }
        }
    }
}
