/*
 * Reads a list of map services from the launching intent, keeps only the entries that can be
 * exported as tiles, and shows them as a single-choice list keyed by service name. When the intent
 * carries no usable entry, it asks the tiled basemap server for the list instead. selectedBasemap
 * is the one piece of state shared by the list's click handler, the adapter and the Download
 * button. It is cleared whenever the list on screen does not contain it. OnCreate wires every view
 * and handler before its only await, so Cancel already works while the server list is loading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Geometry;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.GIS;
using WelveVo.Services;
using Xamarin.Essentials;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Picks the tiled basemap to download for offline use, for the area the map shows.
    /// DownloadOfflineMapLayersActivity sends the tiled basemap services as JSON under "srVM" in
    /// the "data" bundle (request 654); when that list is empty they are read again
    /// (GisService.GetBaseMapServices with a token for the tiled basemap server). The last
    /// downloaded basemap ("onlinebasemap") starts ticked. Download answers the service's name as
    /// "offlinebasemap" with Result.Ok; the map screen then exports the tiles of its current area
    /// (GisFragment.SaveMapOffline), and a failed export is reported there.
    /// </summary>
    [Activity(Label = "OfflineBasemapActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class OfflineBasemapActivity : AppCompatActivity
    {
        /// <summary>
        /// Raw list from the intent or the server; it may hold nameless or non-tiled entries,
        /// because TiledServices filters it each time it is read.
        /// </summary>
        private List<ServiceVM> services = new List<ServiceVM>();
        /// <summary>Service name -> the name shown.</summary>
        private Dictionary<string, string> basemaps = new Dictionary<string, string>();
        /// <summary>
        /// A service name, or empty for no choice; read by the item click, the adapter and
        /// ReturnBasemap.
        /// </summary>
        private string selectedBasemap = string.Empty;
        /// <summary>
        /// Created on the first ShowBasemaps call; later calls only refresh it with the new
        /// dictionary and choice.
        /// </summary>
        private GisBaseMapAdapter adapter;
        private RecyclerView recyclerView;
        private TextView txtEmpty, txtArea, btnDownload, btnCancel;
        private GisService gisService;

        public OfflineBasemapActivity()
        {
            gisService = GisService.Instance;
        }

        /// <summary>
        /// async void: after the await in this method, any exception is still caught by its own
        /// catch block and shown as a dialog.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_offline_basemap);
                Bundle data = Intent.GetBundleExtra("data");
                // A missing bundle or a missing key leaves services as the empty list it started
                // with.
                string json = data?.GetString("srVM");
                if (!string.IsNullOrEmpty(json))
                {
                    // Deserializing the JSON text "null" yields null, which is replaced by an
                    // empty list.
                    services = JsonConvert.DeserializeObject<List<ServiceVM>>(json) ?? new List<ServiceVM>();
                }

                FindViewById<Toolbar>(Resource.Id.offlineBasemapToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.offlineBasemapTitle);
                title.Text = QuarevikAMCaption.Get("GIS", "TitleOfflineBasemap").ToLabel("TitleOfflineBasemap", GetString(Resource.String.map_title_offline_basemap));
                title.SetTextColor(Color.White);
                btnDownload = FindViewById<TextView>(Resource.Id.offlineBasemapDownload);
                btnDownload.Text = QuarevikAMCaption.Get("GIS", "TitleDownloadMap").ToLabel("TitleDownloadMap", GetString(Resource.String.map_btn_download));
                btnDownload.SetTextColor(Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.offlineBasemapCancel);
                btnCancel.Text = QuarevikAMCaption.Get("Common", "BtnCancel").ToLabel("BtnCancel", GetString(Resource.String.map_btn_cancel));
                btnCancel.SetTextColor(Color.White);
                txtArea = FindViewById<TextView>(Resource.Id.offlineBasemapArea);
                txtEmpty = FindViewById<TextView>(Resource.Id.offlineBasemapEmpty);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.offlineBasemapRecycler);
                recyclerView.HasFixedSize = true;
                var divider = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_line));
                recyclerView.AddItemDecoration(divider);
                recyclerView.SetLayoutManager(new LinearLayoutManager(this));

                // Finishing without SetResult hands the caller the default canceled result, so no
                // export starts.
                btnCancel.Click += (sender, e) => Finish();
                btnDownload.Click += (sender, e) => ReturnBasemap();

                // Read before the list is built so the last basemap is ticked; ShowBasemaps clears
                // it if that name is no longer offered.
                selectedBasemap = Preferences.Get("onlinebasemap", string.Empty);
                // Shown before any fetch, so the area is visible while the progress loader runs.
                ShowArea();
                // The server is asked only when nothing in the passed list survives the tiled
                // filter; the fetched list then replaces services.
                if (!TiledServices().Any())
                {
                    await FetchServices();
                }
                // Runs even when the fetch failed, because FetchServices shows its own error; the
                // screen then shows the empty text with Download disabled.
                ShowBasemaps();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>Only tiled map services can be exported; a service without a type is kept.</summary>
        private List<ServiceVM> TiledServices()
        {
            // Example: type "MapServer" or "mapserver" is kept, "FeatureServer" is dropped, and an
            // entry with a blank name is dropped whatever its type.
            return services.Where(s => s != null && !string.IsNullOrWhiteSpace(s.name)
                && (string.IsNullOrEmpty(s.type) || string.Equals(s.type, "MapServer", StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>The services of the tiled basemap server, as GisFragment reads them for its list.</summary>
        private async Task FetchServices()
        {
            var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
            try
            {
                // A configured OfflineBasemapUrl takes precedence over the default tiled service
                // address.
                string serverUrl = string.IsNullOrEmpty(Config.OfflineBasemapUrl) ? Config.TILED_BASEMAP_SERVICE_URI : Config.OfflineBasemapUrl;
                var credential = await MapHelper.GetCredential(new Uri(serverUrl));
                // With no credential the token passed is null.
                var answer = await gisService.GetBaseMapServices(credential?.Token);
                services = answer?.services ?? new List<ServiceVM>();
                // The loader is dismissed on both the success path and the failure path.
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>The area the export will cover: the extent the map shows now, in degrees.</summary>
        private void ShowArea()
        {
            try
            {
                // The map fragment is looked up through the application context as MainActivity;
                // if that cast or lookup fails, the extent is null and the area label keeps its
                // layout text.
                var gisFragment = (QuarevikApplication.getContext() as MainActivity)?.SupportFragmentManager.FindFragmentByTag("GisFragment") as GisFragment;
                var extent = gisFragment?.mapView?.VisibleArea?.Extent;
                if (extent == null)
                {
                    return;
                }
                // Only projected extents are converted to WGS84; an extent with no spatial
                // reference is printed as it stands.
                if (extent.SpatialReference != null && !extent.SpatialReference.IsGeographic)
                {
                    extent = (Envelope)GeometryEngine.Project(extent, SpatialReferences.Wgs84);
                }
                // Latitude comes before longitude, from the south-west corner to the north-east
                // corner, with at most four decimals and a '.' separator. Example: YMin 37.77491,
                // XMin -122.41946 gives "37.7749, -122.4195 - …".
                string area = string.Format(CultureInfo.InvariantCulture, "{0:0.####}, {1:0.####} - {2:0.####}, {3:0.####}", extent.YMin, extent.XMin, extent.YMax, extent.XMax);
                txtArea.Text = string.Format(GetString(Resource.String.map_lbl_area), area);
            }
            catch (Exception)
            {
                // The area is only shown; the map screen exports whatever it shows.
            }
        }

        private void ShowBasemaps()
        {
            // GroupBy collapses repeated names, so ToDictionary cannot fail on a duplicate key;
            // "City_Base" is shown as "City Base".
            basemaps = TiledServices().GroupBy(s => s.name).ToDictionary(g => g.Key, g => g.Key.Replace('_', ' '));
            // ContainsKey throws on null, hence the fallback to an empty string, which is never a
            // key because blank names are filtered out.
            if (!basemaps.ContainsKey(selectedBasemap ?? string.Empty))
            {
                selectedBasemap = string.Empty;
            }
            if (adapter == null)
            {
                adapter = new GisBaseMapAdapter(this, basemaps, selectedBasemap);
                // ElementAt depends on the dictionary's order matching the row order, since the
                // adapter receives this same dictionary.
                adapter.ItemClick += (sender, position) =>
                {
                    selectedBasemap = basemaps.ElementAt(position).Key;
                    adapter.UpdateList(basemaps, selectedBasemap);
                };
                recyclerView.SetAdapter(adapter);
            }
            else
            {
                adapter.UpdateList(basemaps, selectedBasemap);
            }
            // An empty list shows the empty text, hides the list and disables Download.
            txtEmpty.Visibility = basemaps.Any() ? ViewStates.Gone : ViewStates.Visible;
            recyclerView.Visibility = basemaps.Any() ? ViewStates.Visible : ViewStates.Gone;
            btnDownload.Enabled = basemaps.Any();
        }

        private void ReturnBasemap()
        {
            try
            {
                // Download can be enabled with no choice, for example when the saved basemap was
                // not offered.
                if (string.IsNullOrWhiteSpace(selectedBasemap))
                {
                    DialogAlert.Show(this, GetString(Resource.String.map_msg_basemap_required), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                // This intent only carries the chosen name back to the caller through SetResult.
                var intent = new Intent(this, typeof(DownloadOfflineMapLayersActivity));
                intent.PutExtra("offlinebasemap", selectedBasemap);
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
