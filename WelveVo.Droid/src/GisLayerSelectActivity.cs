/*
 * Runs in one pass on create: the intent's layers are put into display order, the saved choice is
 * matched against those rows, and only then is the adapter built, because it is handed the very
 * selectedLayers list that later taps change. layers holds the layers as received, hierarchyLayers
 * the rows in display order, and selectedLayers the ticked rows; the adapter reads the last two.
 * Each tap edits selectedLayers in place and asks the adapter to redraw, and Save reads it once
 * more in display order before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Chooses the map layers the user sees. GisFragment.AddLayers sends the company's layers as
    /// JSON under "hierarchySublayers" in the "data" bundle (request 809). Groups head their child
    /// layers (ParentID = the group's ShapeFileID); tapping a group selects or clears all its
    /// children. The layers ticked at the start are the user's saved ones:
    /// GisService.GetUserPreferenceLayers online (none saved means all), the "UserLayers"
    /// preference while the map is offline. Save answers "selectedLayers" (JSON list of the ticked
    /// layers, groups left out) with Result.Ok; GisFragment.OnLayersSave then stores the choice
    /// (GisService.SaveUserLayers online) and reloads the map's layers.
    /// </summary>
    [Activity(Label = "GisLayerSelectActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class GisLayerSelectActivity : AppCompatActivity
    {
        /// <summary>
        /// Layers as received; they stay empty when the bundle or its JSON is missing, and then the
        /// empty text is shown instead of the list.
        /// </summary>
        private List<AssetShapeFileVM> layers = new List<AssetShapeFileVM>();
        private List<AssetShapeFileVM> hierarchyLayers = new List<AssetShapeFileVM>();
        /// <summary>
        /// Shared with the adapter by reference; taps add and remove items in place.
        /// </summary>
        private List<AssetShapeFileVM> selectedLayers = new List<AssetShapeFileVM>();
        private GisAssetLayerAdapter adapter;
        private RecyclerView recyclerView;
        private TextView txtEmpty, btnSave, btnCancel;
        private GisService gisService;

        public GisLayerSelectActivity()
        {
            gisService = GisService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_gis_layer_select);

                Bundle data = Intent.GetBundleExtra("data");
                string json = data?.GetString("hierarchySublayers");
                if (!string.IsNullOrEmpty(json))
                {
                    // A JSON "null" makes DeserializeObject return null, hence the fallback to an
                    // empty list.
                    layers = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(json) ?? new List<AssetShapeFileVM>();
                }

                FindViewById<Toolbar>(Resource.Id.gisLayerToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.gisLayerTitle);
                title.Text = QuarevikAMCaption.Get("GIS", "TitleLayers").ToLabel("TitleLayers", GetString(Resource.String.map_title_layers));
                title.SetTextColor(Color.White);
                btnSave = FindViewById<TextView>(Resource.Id.gisLayerSave);
                btnSave.Text = QuarevikAMCaption.Get("Common", "BtnSave").ToLabel("BtnSave", GetString(Resource.String.map_btn_save));
                btnSave.SetTextColor(Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.gisLayerCancel);
                btnCancel.Text = QuarevikAMCaption.Get("Common", "BtnCancel").ToLabel("BtnCancel", GetString(Resource.String.map_btn_cancel));
                btnCancel.SetTextColor(Color.White);
                txtEmpty = FindViewById<TextView>(Resource.Id.gisLayerEmpty);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.gisLayerRecycler);

                btnCancel.Click += (sender, e) => Finish();
                btnSave.Click += (sender, e) => SaveLayers();

                // The recycler is given its layout and divider now; SetList attaches the adapter
                // later.
                SetRecyclerView();
                // Must run before LoadUserLayers, which picks the ticked items out of
                // hierarchyLayers.
                SortHierarchyLayers();

                var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
                try
                {
                    await LoadUserLayers();
                    ProgressBarLoader.Dismiss(progress);
                }
                catch (Exception ex)
                {
                    // The saved choice could not be read: the screen still opens, with nothing ticked.
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
                // Runs whether or not loading succeeded, so the list always appears.
                SetList();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView()
        {
            recyclerView.HasFixedSize = true;
            var layoutManager = new LinearLayoutManager(this);
            var divider = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
            divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_line));
            recyclerView.AddItemDecoration(divider);
            recyclerView.SetLayoutManager(layoutManager);
        }

        /// <summary>
        /// Each group with children comes first, followed by its children; then the layers not in
        /// a group. Groups without children are left out.
        /// </summary>
        private void SortHierarchyLayers()
        {
            hierarchyLayers = new List<AssetShapeFileVM>();
            var plainLayers = layers.Where(l => !l.IsGroup).ToList();
            foreach (var group in layers.Where(l => l.IsGroup))
            {
                // A layer whose ParentID matches no group's ShapeFileID is not placed here; it
                // ends up among the ungrouped layers at the tail.
                var children = plainLayers.Where(l => l.ParentID == group.ShapeFileID).ToList();
                if (children.Any())
                {
                    hierarchyLayers.Add(group);
                    hierarchyLayers.AddRange(children);
                }
            }
            // Each plain layer already placed under a group is skipped; with group G (ShapeFileID
            // 5), A (ParentID 5) and B (ParentID 0), the rows come out as G, A, B.
            hierarchyLayers.AddRange(plainLayers.Where(l => !hierarchyLayers.Contains(l)));
        }

        /// <summary>
        /// Ticks the user's saved layers. The adapter compares by reference, so the ticked items
        /// are taken from the displayed list.
        /// </summary>
        private async System.Threading.Tasks.Task LoadUserLayers()
        {
            // Groups are never ticked themselves; only plain layers can enter the selection.
            var plainLayers = hierarchyLayers.Where(l => !l.IsGroup).ToList();
            // Any one of the three offline checks sends the lookup to the local preference instead
            // of the server.
            if (Config.isMapOffline || Config.IS_OFFLINE || !QuarevikAMConnectivity.IsConnected())
            {
                string json = Preferences.Get("UserLayers", string.Empty);
                var saved = string.IsNullOrEmpty(json) ? new List<AssetShapeFileVM>() : JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(json) ?? new List<AssetShapeFileVM>();
                // Saved layers are matched by ID, so a saved layer no longer in the received list
                // simply drops out of the choice.
                var savedIds = saved.Select(s => s.ID).ToList();
                selectedLayers = plainLayers.Where(l => savedIds.Contains(l.ID)).ToList();
            }
            else
            {
                // A null answer is treated as no saved layers, which ticks every plain layer.
                var ids = await gisService.GetUserPreferenceLayers() ?? new List<int>();
                // The map shows every layer while the user has saved none (BaseGisFragment.ProcessUserPrefLayers).
                selectedLayers = ids.Any() ? plainLayers.Where(l => ids.Contains(l.ID)).ToList() : plainLayers.ToList();
            }
        }

        private void SetList()
        {
            // The adapter receives the same list instances, so later in-place edits appear once
            // UpdateList redraws.
            adapter = new GisAssetLayerAdapter(this, hierarchyLayers, selectedLayers);
            recyclerView.SetAdapter(adapter);
            adapter.ItemClick += (sender, position) =>
            {
                try
                {
                    // The position indexes hierarchyLayers because the adapter was built over that
                    // same list.
                    OnLayerClick(hierarchyLayers[position]);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            // With no rows at all only the empty text shows, and the list is hidden.
            txtEmpty.Visibility = hierarchyLayers.Any() ? ViewStates.Gone : ViewStates.Visible;
            recyclerView.Visibility = hierarchyLayers.Any() ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnLayerClick(AssetShapeFileVM layer)
        {
            if (layer.IsGroup)
            {
                // Children are taken from hierarchyLayers, the same list selectedLayers was filled
                // from, so Contains finds them.
                var children = hierarchyLayers.Where(l => !l.IsGroup && l.ParentID == layer.ShapeFileID).ToList();
                // A group toggles its children: with three children and two ticked, a tap adds the
                // third; a second tap, with all three ticked, clears all three.
                if (children.All(c => selectedLayers.Contains(c)))
                {
                    selectedLayers.RemoveAll(l => children.Contains(l));
                }
                else
                {
                    // Only children not yet ticked are added, so the selection holds no
                    // duplicates.
                    selectedLayers.AddRange(children.Where(c => !selectedLayers.Contains(c)));
                }
            }
            else if (selectedLayers.Contains(layer))
            {
                selectedLayers.Remove(layer);
            }
            else
            {
                selectedLayers.Add(layer);
            }
            // The same list instances are passed back; the call is what triggers the redraw.
            adapter.UpdateList(hierarchyLayers, selectedLayers);
        }

        private void SaveLayers()
        {
            try
            {
                // Filtering hierarchyLayers keeps display order rather than tap order and leaves
                // groups out.
                var chosen = hierarchyLayers.Where(l => !l.IsGroup && selectedLayers.Contains(l)).ToList();
                // An empty choice is refused with a message and the screen stays open.
                if (!chosen.Any())
                {
                    DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "MsgLayerRequired").ToLabel("MsgLayerRequired", GetString(Resource.String.map_msg_layer_required)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("selectedLayers", JsonConvert.SerializeObject(chosen));
                // Result.Ok with the JSON is what the caller acts on; Cancel finishes without
                // setting a result.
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
