// Stand-in for the phone: starts the app's Application class and launcher activity from the
// manifest, runs one command at a time on its UI thread and prints the screen. The work of the
// screens is in stubs/Android; this only reads commands and shows what the views hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Activity = Android.App.Activity;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Device
{
    public sealed class Phone : IDisposable
    {
        readonly UiContext ui = new UiContext { WaitsForUser = () => DeviceHost.TopDialog is AlertDialogBase d && !(d is ProgressDialog) || ZXing.Mobile.MobileBarcodeScanner.IsScanning };
        readonly SynchronizationContext previousContext;
        readonly IDisposable awaits;
        int toastsShown, errorsShown;

        /// <summary>The environment variable that points the app's tiled basemap server (Config.TILED_BASEMAP_SERVICE_URI) at this machine.</summary>
        public const string TiledBasemapSetting = "WELVEVO_TILED_BASEMAP_SERVICE_URI";

        /// <summary>The basemap shown: a local tile package with the service it came from, or the basemap's name.</summary>
        static string Basemap(Esri.ArcGISRuntime.Mapping.Basemap basemap)
        {
            var cache = basemap?.BaseLayers.OfType<Esri.ArcGISRuntime.Mapping.ArcGISTiledLayer>().Select(l => l.TileCache).FirstOrDefault(c => c != null);
            if (cache != null)
                return "; basemap " + Path.GetFileName(cache.Path) + " (" + cache.Service?.Segments.Reverse().Skip(1).FirstOrDefault()?.TrimEnd('/') + ")";
            return string.IsNullOrEmpty(basemap?.Name) ? "" : "; basemap " + basemap.Name;
        }

        /// <summary>Lays the app's data folder and resources, creates the Application class and starts the launcher.</summary>
        public Phone(string dataFolder, bool startLauncher = true)
        {
            previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            DeviceHost.UiContext = ui;
            awaits = ui.TrackAwaits();
            toastsShown = DeviceHost.Toasts.Count;
            errorsShown = DeviceHost.Errors.Count;
            MainThread.Context = ui;
            FileSystem.AppDataDirectory = Path.GetFullPath(dataFolder);
            // The app's own files folder (Environment.SpecialFolder.Personal: the offline geodatabases) is the data folder, as on a phone.
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FileSystem.AppDataDirectory);
            // The tiled basemap server the app names (an outside host) is the one this setting names, by default the server stand-in's default address.
            WelveVo.Config.TILED_BASEMAP_SERVICE_URI = Environment.GetEnvironmentVariable(TiledBasemapSetting) ?? "http://127.0.0.1:5080/arcgis/rest/services";
            var app = typeof(WelveVo.Droid.Resource).Assembly;
            Application.RegisterResources(typeof(WelveVo.Droid.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
            Run(() => DeviceHost.StartApplication(Resolve(app, AppManifest.ApplicationName)));
            if (startLauncher)
                Run(() => DeviceHost.Start(Resolve(app, AppManifest.LauncherActivityName)));
        }

        /// <summary>Switches the phone off: every activity finishes, its dialogs close.</summary>
        public void Dispose()
        {
            Run(() => { foreach (var a in DeviceHost.Activities.Reverse()) a.Finish(); });
            awaits.Dispose();
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>
        /// Android creates the manifest's class by its exact Java name, but here the name is
        /// matched to a .NET type in the app assembly, either by full name with case ignored or by
        /// the part after the last dot alone, and the first type that matches is used.
        /// </summary>
        static Type Resolve(System.Reflection.Assembly app, string javaName) =>
            app.GetTypes().First(t => string.Equals(t.FullName, javaName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.Name, javaName.Split('.').Last(), StringComparison.Ordinal));

        void Run(Action action)
        {
            ui.Post(_ => DeviceHost.Run(action), null);
            ui.RunUntilIdle(e => DeviceHost.Errors.Add(e));
        }

        /// <summary>Runs one command line and returns the screen after it.</summary>
        public string Execute(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Screen();
            string arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument: " + line);
            string note = null;
            switch (parts[0].ToLowerInvariant())
            {
                case "screen": break;
                case "tap": Run(() => Find(arg(1)).PerformClick()); break;
                case "type": Run(() => ((TextView)Find(arg(1))).Text = parts.Length > 2 ? parts[2] : string.Empty); break;
                case "check": Run(() => Find(arg(1)).PerformClick()); break;
                case "enter": Run(() => ((TextView)Find(arg(1))).OnEditorAction(Android.Views.InputMethods.ImeAction.Done)); break;
                case "select": Run(() => Select(Find(arg(1)), int.Parse(arg(2)))); break;
                case "row": Run(() => Row(Find(arg(1)), int.Parse(arg(2)))); break;
                case "scroll": Run(() => ((RecyclerView)Find(arg(1))).ScrollToEnd()); break;
                case "long": Run(() => (((RecyclerView)Find(arg(1))).GetChildAt(int.Parse(arg(2))) ?? throw new ArgumentException("no row " + arg(2))).PerformLongClick()); break;
                case "menu": Run(() => Menu(arg(1))); break;
                case "dialog": note = DeviceHost.TapDialogButton(line.Trim().Substring(6).Trim()) ? null : "no such dialog button"; ui.RunUntilIdle(e => DeviceHost.Errors.Add(e)); break;
                case "back": Run(ZXing.Mobile.MobileBarcodeScanner.IsScanning ? ZXing.Mobile.MobileBarcodeScanner.CancelScan : DeviceHost.Back); break;
                case "start": Run(() => Start(arg(1), parts.Length > 2 ? parts[2] : string.Empty)); break;
                case "pref": Preference(arg(1), parts.Length > 2 ? parts[2] : string.Empty); break;
                case "scan": Run(() => ZXing.Mobile.MobileBarcodeScanner.Supply(arg(1))); break;
                case "maptap":
                case "mapdoubletap":
                    var at = arg(2).Split(' ').Select(n => double.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    var twice = parts[0].ToLowerInvariant() == "mapdoubletap";
                    Run(() => { var map = (Esri.ArcGISRuntime.UI.Controls.MapView)Find(arg(1)); if (twice) map.PerformDoubleTap(at[0], at[1]); else map.PerformTap(at[0], at[1]); });
                    break;
                case "push":
                    var push = line.Trim().Substring(4).Trim().Split('|', 3);
                    var data = Com.OneSignal.OneSignal.AdditionalData(push.Length > 2 ? push[2] : null);
                    Run(() => note = Com.OneSignal.OneSignal.DeliverPush(push[0], push.Length > 1 ? push[1] : string.Empty, data) ? null : "the app takes no push");
                    break;
                case "notification": Run(() => note = Com.OneSignal.OneSignal.OpenPush() ? null : "no push to open"); break;
                default: note = "unknown command: " + parts[0]; break;
            }
            return (note != null ? "! " + note + "\n" : string.Empty) + Screen();
        }

        View Find(string name)
        {
            // A view without a resource name is shown, and found, by its number.
            var id = int.TryParse(name, out var number) && number > 0 ? number : ResourceTable.GetId("id", name);
            var roots = new List<View>();
            if (DeviceHost.TopDialog != null) roots.Add(DeviceHost.TopDialog.Window.DecorView);
            if (DeviceHost.CurrentActivity != null) roots.Add(DeviceHost.CurrentActivity.Window.DecorView);
            // Unlike Android's findViewById, which walks the tree parent first and also finds
            // hidden views, this lookup takes visible views only, with later siblings ahead of
            // earlier ones, and an id of 0 matches nothing.
            return roots.SelectMany(TopFirst).FirstOrDefault(v => v.Id == id && id != 0)
                // Else a view inside a list row (a row's menu icon), the first row's first.
                ?? roots.SelectMany(TopFirst).OfType<RecyclerView>().SelectMany(r => Enumerable.Range(0, r.ChildCount).Select(r.GetChildAt)).SelectMany(TopFirst).FirstOrDefault(v => v.Id == id && id != 0)
                ?? throw new ArgumentException("no visible view '" + name + "'");
        }

        /// <summary>The visible views in touch order, as a phone hit-tests: a later sibling (a fragment laid over a list) first.</summary>
        static IEnumerable<View> TopFirst(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible) yield break;
            if (root is ViewGroup g && !(root is RecyclerView) && !(root is AdapterView))
                // A pager's current page is on top of the pages it keeps beside it.
                foreach (var c in g.Children.AsEnumerable().Reverse().OrderBy(c => root is ViewPager pager && c == pager.CurrentPageView ? 0 : 1).ToList()) foreach (var v in TopFirst(c)) yield return v;
            yield return root;
        }

        static void Select(View view, int n)
        {
            switch (view)
            {
                case ViewPager pager: pager.CurrentItem = n; break;
                case TabLayout tabs: tabs.GetTabAt(n).Select(); break;
                case AutoCompleteTextView auto: auto.SelectDropDownItem(n); break;
                case AdapterView list: list.SetSelection(n); break;
                default: throw new ArgumentException(view + " has no selection");
            }
        }

        static void Row(View view, int n)
        {
            switch (view)
            {
                case RecyclerView recycler: (recycler.GetChildAt(n) ?? throw new ArgumentException("no row " + n)).PerformClick(); break;
                case ListView list: list.PerformItemClick(n); break;
                case AutoCompleteTextView auto: auto.SelectDropDownItem(n); break;
                default: throw new ArgumentException(view + " has no rows");
            }
        }

        static void Menu(string name)
        {
            var id = ResourceTable.GetId("id", name);
            var act = DeviceHost.CurrentActivity;
            var nav = new[] { DeviceHost.TopDialog?.Window.DecorView, act.Window.DecorView }.SelectMany(Visible).OfType<BottomNavigationView>().FirstOrDefault(b => b.Menu.FindItem(id) != null);
            if (nav != null) nav.SelectItem(id);
            else if (act.OptionsMenu?.FindItem(id)?.IsVisible != true) throw new ArgumentException("no menu item '" + name + "'"); // a hidden item is not shown to tap
            else DeviceHost.SelectOptionsItem(id);
        }

        static void Start(string activity, string extras)
        {
            var type = typeof(WelveVo.Droid.Resource).Assembly.GetTypes().First(t => t.Name == activity && typeof(Activity).IsAssignableFrom(t));
            var intent = new Intent(DeviceHost.CurrentActivity ?? (Context)Application.Context, type);
            foreach (var pair in extras.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var (key, kind, value) = Typed(pair);
                switch (kind)
                {
                    case "int": intent.PutExtra(key, int.Parse(value)); break;
                    case "bool": intent.PutExtra(key, bool.Parse(value)); break;
                    default: intent.PutExtra(key, value); break;
                }
            }
            DeviceHost.Start(type, intent);
        }

        static void Preference(string keyAndKind, string value)
        {
            var (key, kind, _) = Typed(keyAndKind + "=");
            switch (kind)
            {
                case "int": Preferences.Set(key, int.Parse(value)); break;
                case "bool": Preferences.Set(key, bool.Parse(value)); break;
                default: Preferences.Set(key, value); break;
            }
        }

        /// <summary>"key=value", "key:int=5" or "key:bool=true".</summary>
        static (string Key, string Kind, string Value) Typed(string pair)
        {
            var eq = pair.IndexOf('=');
            var name = eq < 0 ? pair : pair.Substring(0, eq);
            var value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
            var colon = name.IndexOf(':');
            return colon < 0 ? (name, "string", value) : (name.Substring(0, colon), name.Substring(colon + 1), value);
        }

        static IEnumerable<View> Visible(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ViewGroup g && !(root is RecyclerView) && !(root is AdapterView))
                foreach (var c in g.Children.ToList()) foreach (var v in Visible(c)) yield return v;
        }

        /// <summary>The current activity and its fragments, the visible views, list rows, menus, the open dialog and new toasts.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var act = DeviceHost.CurrentActivity;
            if (act == null) sb.AppendLine("== (no activity)");
            else
            {
                var fragments = act is FragmentActivity fa ? Fragments(fa.SupportFragmentManager) : new List<string>();
                sb.AppendLine("== " + act.GetType().Name + (fragments.Count > 0 ? " [" + string.Join(", ", fragments) + "]" : string.Empty));
                Describe(act.Window.DecorView, sb);
                var menu = act.OptionsMenu as Android.Views.Menu;
                var items = menu?.Items.Where(i => i.IsVisible).Select(i => Name(i.ItemId) + "(" + i.TitleFormatted + ")").ToList();
                if (items != null && items.Count > 0) sb.AppendLine("  menu: " + string.Join(" ", items));
                // Action views (a badge) show in the bar beside the menu.
                foreach (var i in menu?.Items.Where(i => i.IsVisible && i.ActionView != null) ?? Enumerable.Empty<IMenuItem>()) Describe(i.ActionView, sb);
            }
            var dialog = DeviceHost.TopDialog;
            if (dialog != null)
            {
                sb.AppendLine("-- dialog" + (string.IsNullOrEmpty(dialog.Title) ? string.Empty : ": " + dialog.Title));
                if (dialog is AlertDialogBase alert && !string.IsNullOrEmpty(alert.Message)) sb.AppendLine("  " + alert.Message);
                Describe(dialog.Window.DecorView, sb);
                sb.AppendLine("  buttons: " + string.Join(" | ", DeviceHost.DialogButtons(dialog)));
            }
            var toasts = DeviceHost.Toasts;
            foreach (var t in toasts.Skip(toastsShown)) sb.AppendLine("-- toast: " + t);
            toastsShown = toasts.Count;
            var errors = DeviceHost.Errors.ToList();
            foreach (var e in errors.Skip(errorsShown)) sb.AppendLine("!! " + e.GetType().Name + ": " + e.Message);
            errorsShown = errors.Count;
            return sb.ToString();
        }

        static List<string> Fragments(Android.Support.V4.App.FragmentManager manager) =>
            manager.Fragments.Where(f => f != null && f.IsVisible).SelectMany(f => new[] { f.GetType().Name }.Concat(Fragments(f.ChildFragmentManager))).ToList();

        static string Name(int id) => ResourceTable.GetName(id) ?? (id > 0 ? id.ToString() : null);

        static void Describe(View root, StringBuilder sb)
        {
            foreach (var v in Visible(root))
            {
                var id = Name(v.Id);
                var text = v is TextView t ? t.Text : v is Toolbar bar ? bar.Title : v is CollapsingToolbarLayout ct && ct.TitleEnabled ? ct.Title : null;
                if (id == null && string.IsNullOrEmpty(text)) continue;
                var state = new List<string>();
                if (!v.Enabled) state.Add("disabled");
                if (v is CompoundButton c) state.Add(c.Checked ? "checked" : "unchecked");
                if (v is EditText e && string.IsNullOrEmpty(e.Text) && !string.IsNullOrEmpty(e.Hint)) state.Add("hint: " + e.Hint);
                if (v is Spinner s && s.SelectedItem != null) state.Add("selected: " + s.SelectedItem);
                sb.Append("  ").Append(id ?? "-").Append(' ').Append(v.GetType().Name);
                if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", " ")).Append('"');
                if (state.Count > 0) sb.Append(" [").Append(string.Join(", ", state)).Append(']');
                sb.AppendLine();
                if (v is RecyclerView || v is ListView)
                {
                    var rows = ((ViewGroup)v).Children;
                    for (int i = 0; i < rows.Count; i++)
                        sb.AppendLine("    row " + i + ": " + string.Join(" | ", Visible(rows[i]).OfType<TextView>().Select(x => x.Text).Where(x => !string.IsNullOrWhiteSpace(x))));
                }
                if (v is Esri.ArcGISRuntime.UI.Controls.MapView map)
                {
                    // The centre shown, as WGS84 longitude and latitude.
                    var centre = map.GetCurrentViewpoint(Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale)?.TargetGeometry is Esri.ArcGISRuntime.Geometry.MapPoint shown
                        ? (Esri.ArcGISRuntime.Geometry.MapPoint)Esri.ArcGISRuntime.Geometry.GeometryEngine.Project(shown, Esri.ArcGISRuntime.Geometry.SpatialReferences.Wgs84) : null;
                    sb.AppendLine("    map: layers " + string.Join(" ", map.Map?.OperationalLayers.Select(l => l.Name + "(" + l.LoadStatus + ")") ?? new string[0]) + "; graphics " + map.GraphicsOverlays.Sum(o => o.Graphics.Count)
                        + (centre != null ? FormattableString.Invariant($"; centre {centre.X:0.####} {centre.Y:0.####}") : "") + (map.LocationDisplay.IsEnabled ? "; location on" : "") + Basemap(map.Map?.Basemap));
                }
                if (v is BottomNavigationView nav)
                    sb.AppendLine("    items: " + string.Join(" ", ((Android.Views.Menu)nav.Menu).Items.Where(i => i.IsVisible).Select(i => Name(i.ItemId) + "(" + i.TitleFormatted + ")" + (i.IsChecked ? "*" : string.Empty) + (i.IsEnabled ? string.Empty : "[disabled]"))));
            }
        }
    }
}
