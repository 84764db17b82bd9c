/*
 * Lets the user choose feature-service GIS layers to take offline, delete offline layers, or
 * download or delete an offline basemap, and reports the choice back to MainActivity through the
 * result intent. OnCreate unpacks JSON strings from the "data" bundle and wires the buttons. It
 * then loads the saved selection and builds a grouped layer list from the GisFragment in
 * MainActivity before it hands that list to a RecyclerView adapter. Row taps toggle entries in
 * selectedOfflineLayers, a list the adapter also holds. Each confirming action ends with SetResult
 * and Finish, carrying a flag or JSON extra; the basemap download first goes through
 * OfflineBasemapActivity and is relayed back in OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.GIS;

namespace WelveVo.Droid
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Label = "DownloadOfflineMapLayersActivity")]
    public class DownloadOfflineMapLayersActivity : AppCompatActivity
    {
        TextView txtEmpty;
        GisFragment gisFragment;
        GisOfflineLayersAdapter adapter;
        RecyclerView recyclerView;
        Intent bundleData;
        Bundle editBundle;
        /// <summary>
        /// Services deserialized from the "srVM" extra; they are only passed on, re-serialized, to
        /// OfflineBasemapActivity.
        /// </summary>
        List<ServiceVM> serviceList = new List<ServiceVM>();
        TextView txtdownloadlayer;
        TextView txtDownloadDeleteMap;
        TextView txtcancel;

        public List<GeodatabaseFeatureTable> localFeatureTables = new List<GeodatabaseFeatureTable>();
        /// <summary>
        /// The current layer selection, given to the adapter and toggled by row taps.
        /// GetOfflineLayerPreferences replaces it with the saved selection.
        /// </summary>
        public List<AssetShapeFileVM> selectedOfflineLayers = new List<AssetShapeFileVM>();
        /// <summary>
        /// Flattened display list of group headers and layers. Adapter positions index straight
        /// into it, so a click at position e refers to hierarchySublayers[e].
        /// </summary>
        List<AssetShapeFileVM> hierarchySublayers = new List<AssetShapeFileVM>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            try
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    SetTheme(Resource.Style.AppTheme);
                }

                SetContentView(Resource.Layout.layout_gis_offline_layers_selection);
                // A missing "data" bundle or key makes the following lines throw; the catch below
                // shows the error and the screen stays half set up.
                bundleData = Intent;
                editBundle = bundleData.GetBundleExtra("data");
                hierarchySublayers = new List<AssetShapeFileVM>();
                localFeatureTables = JsonConvert.DeserializeObject<List<GeodatabaseFeatureTable>>(editBundle.GetString("localFeatureTables"));
                serviceList = JsonConvert.DeserializeObject<List<ServiceVM>>(editBundle.GetString("srVM"));

                // The view must be found before InItViews, which may hide it in the empty state.
                recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerview);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // InItViews also loads the saved selection and builds hierarchySublayers, so both
                // exist before SetGisList creates the adapter from them.
                InItViews();
                SetRecyclerView();
                SetGisList();
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews()
        {
            try
            {
                txtcancel = FindViewById<TextView>(Resource.Id.txtcancel);
                // Cancel finishes without SetResult, so the caller gets the default canceled
                // result.
                txtcancel.Click += (sender, e) =>
                {
                    Finish();
                    selectedOfflineLayers = new List<AssetShapeFileVM>();
                    gisFragment = (GisFragment)SupportFragmentManager.FindFragmentByTag("GisFragment");
                };

                txtdownloadlayer = FindViewById<TextView>(Resource.Id.txtdownloadlayer);
                // The flag is refreshed from the stored preference, defaulting to false when
                // nothing is stored.
                Config.isLayerOffline = Xamarin.Essentials.Preferences.Get("IsLayerOffline", false);      

                // While the basemap is offline, the layer download button is greyed out on white
                // and disabled.
                if (Config.isMapOffline)
                {
                    txtdownloadlayer.SetTextColor(CustomColor.GetColor(this, Resource.Color.textview_disable));
                    txtdownloadlayer.Enabled = false;
                    txtdownloadlayer.SetBackgroundColor(Color.White);
                }

                // One button serves two roles: it deletes when layers are already offline,
                // otherwise it downloads the selection.
                txtdownloadlayer.Text = Config.isLayerOffline ? QuarevikAMCaption.Get("GIS", "TitleDeleteLayer") : QuarevikAMCaption.Get("GIS", "TitleDownloadLayer");

                txtdownloadlayer.Click += (sender, e) =>
                {
                    try
                    {
                        if (Config.isLayerOffline)
                        {
                            DeleteOfflineLayers();
                        }
                        else if (selectedOfflineLayers.Any())
                        {
                            // The selection goes back to MainActivity as a JSON list under
                            // "selectedOfflineLayers".
                            var intent = new Intent(this, typeof(MainActivity));
                            intent.PutExtra("selectedOfflineLayers", JsonConvert.SerializeObject(selectedOfflineLayers));
                            SetResult(Result.Ok, intent);
                            Finish();
                        }
                        else
                        {
                            // Download with nothing selected only shows an error and keeps the
                            // screen open.
                            DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "MsgLayerRequired"), QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    }
                    catch (Exception ex)
                    {
                        var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                txtDownloadDeleteMap = FindViewById<TextView>(Resource.Id.txtDownloadDeleteMap);
                // The basemap button is usable only once layers are offline.
                if (Config.isLayerOffline)
                {
                    txtDownloadDeleteMap.Enabled = true;
                    txtDownloadDeleteMap.SetTextColor(CustomColor.GetColor(this, Resource.Color.BaseColorLighter));
                    txtDownloadDeleteMap.SetBackgroundColor(CustomColor.GetColor(this, Resource.Color.IconColor));
                }
                else
                {
                    txtDownloadDeleteMap.Enabled = false;
                    txtDownloadDeleteMap.SetTextColor(CustomColor.GetColor(this, Resource.Color.textview_disable));
                    txtDownloadDeleteMap.SetBackgroundColor(Color.White);
                }

                txtDownloadDeleteMap.Click += (sender, e) =>
                {
                    // Both basemap actions need a network connection; without one only the
                    // no-network message is shown.
                    if (QuarevikAMConnectivity.IsConnected())
                    {
                        if (Config.isMapOffline)
                        {
                            // After confirmation, the progress dialog is shown and dismissed
                            // around DeleteMap, which runs synchronously and finishes the
                            // activity.
                            DialogAlert.ShowConfirmation(this, QuarevikAMCaption.Get("GIS", "MsgDeleteMap"), QuarevikAMCaption.Get("GIS", "TitleDeleteMap"),
                              delegate
                              {
                                  ProgressDialog progress = ProgressBarLoader.show(this, QuarevikAMCaption.Get("GIS", "MsgDeleteBaseMap"));
                                  DeleteMap();
                                  ProgressBarLoader.Dismiss(progress);
                              }, delegate { });
                        
                            // Returning here stops a tap from both deleting the map and opening
                            // the download screen.
                            return;
                        }
                        
                        var dataBundle = new Bundle();
                        dataBundle.PutString("srVM", JsonConvert.SerializeObject(serviceList));
                        var nextEditOperationIntent = new Intent(this, typeof(OfflineBasemapActivity));
                        nextEditOperationIntent.PutExtra("data", dataBundle);
                        // Request code 654 is the one OnActivityResult checks to relay the chosen
                        // basemap.
                        StartActivityForResult(nextEditOperationIntent, 654);
                    }
                    else
                    {
                        DialogAlert.Show(this, Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"], QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                txtEmpty = FindViewById<TextView>(Resource.Id.txtEmpty);

                if (Config.isMapOffline)
                {
                    // SortHierarchyLayers has not run yet here, so hierarchySublayers is the empty
                    // list set in OnCreate; the null check passes whenever layers are offline.
                    if (Config.isLayerOffline && hierarchySublayers != null)
                    {
                        txtEmpty.Visibility = ViewStates.Gone;
                    }
                    else 
                    {
                        recyclerView.Visibility = ViewStates.Gone;
                        txtEmpty.Visibility = ViewStates.Visible;
                    }

                    txtDownloadDeleteMap.Text = QuarevikAMCaption.Get("GIS", "TitleDeleteMap");
                }

                // The selection is loaded before the list is built; SetGisList needs both
                // afterwards.
                GetOfflineLayerPreferences();
                SortHierarchyLayers();
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Builds the display order from the GisFragment: each group layer that has feature-service
        /// children is marked isParent and followed by those children, then every remaining
        /// feature-service layer is appended. Example: group G with ShapeFileID 5 and layers A
        /// (ParentID 5) and B (ParentID 9) give [G, A, B].
        /// </summary>
        private void SortHierarchyLayers()
        {
            try
            {
                // The object from QuarevikApplication.getContext() is cast to MainActivity; any
                // other type throws and lands in the catch.
                var fragment = ((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                if (fragment is GisFragment)
                {
                    GisFragment gisFragment = (GisFragment)fragment;
                    hierarchySublayers = new List<AssetShapeFileVM>();

                    // With no additional layers the list stays empty, even if gisLayers has
                    // entries.
                    if (gisFragment.additionalLayers != null)
                    {
                        // This is a deferred query, so it is re-run over gisLayers for each group
                        // and again for the leftovers.
                        var layers = gisFragment.gisLayers.Where(g => g.FeatureService == true);

                        foreach (var parentLayer in gisFragment.additionalLayers.Where(t => t.IsGroup == true))
                        {
                            var parent = parentLayer;
                            var childlayers = layers.Where(g => g.ParentID == parentLayer.ShapeFileID).ToList();

                            // A group whose children are none of the feature-service layers is
                            // left out entirely.
                            if (childlayers.Any())
                            {
                                parent.isParent = true;
                                hierarchySublayers.Add(parent);
                                hierarchySublayers.AddRange(childlayers);
                            }
                        }

                        // Leftovers are found by ID, so a layer already placed under a group is
                        // not added twice.
                        var ids = hierarchySublayers.Select(t => t.ID).ToList();
                        var others = layers.Where(t => !ids.Contains(t.ID)).ToList();
                        hierarchySublayers.AddRange(others);
                    }
                }
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Returns the "deletedOfflinemap" flag together with the stored "onlinebasemap" value
        /// (empty when unset) as "offlinebasemap" for MainActivity.
        /// </summary>
        public void DeleteMap()
        {
            try
            {
                var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("deletedOfflinemap", "deletedOfflinemap");
                intent.PutExtra("offlinebasemap", Xamarin.Essentials.Preferences.Get("onlinebasemap", string.Empty));
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void DeleteOfflineLayers()
        {
            try
            {
                // Nothing changes unless the user confirms; the second delegate does nothing.
                DialogAlert.ShowConfirmation(this, QuarevikAMCaption.Get("Common", "LblOfflineDB"), QuarevikAMCaption.Get("GIS", "TitleDeleteLayer"),
                delegate
                {
                    // Clearing the flag before finishing makes the next visit show the download
                    // role again.
                    Xamarin.Essentials.Preferences.Set("IsLayerOffline", false);
                    var intent = new Intent(this, typeof(MainActivity));
                    intent.PutExtra("deletedOfflineLayers", "deletedOfflineLayers");
                    SetResult(Result.Ok, intent);
                    Finish();
                }, delegate { });
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // The list is vertical, with a custom divider drawable between rows.
                    recyclerView.HasFixedSize = true;
                    var linearLayoutManager = new LinearLayoutManager(this);
                    var dividerItemDecoration = new Android.Support.V7.Widget.DividerItemDecoration(recyclerView.Context, LinearLayoutManager.Vertical);
                    dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.recyclerview_divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    recyclerView.SetLayoutManager(linearLayoutManager);
                }
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetGisList()
        {
            try
            {
                // The first call creates the adapter; later calls would only refresh its data.
                if (recyclerView.GetAdapter() == null)
                {
                    adapter = new GisOfflineLayersAdapter(this, hierarchySublayers, selectedOfflineLayers);
                    recyclerView.SetAdapter(adapter);
                }
                else
                {
                    adapter.UpdateList(hierarchySublayers, selectedOfflineLayers);
                }

                // The handler is attached on each call; OnCreate calls this once. e is the tapped
                // row position.
                adapter.ItemClick += (sender, e) =>
                {
                    try
                    {
                        var fragment = ((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                        if (fragment is GisFragment)
                        {
                            // Each layer needs the user's "Sync" permission for its ShapeFileID;
                            // otherwise a warning names the layer.
                            if (MapPreferences.GisUserPermission(hierarchySublayers[e].ShapeFileID, "Sync"))
                            {
                                listOfflineMapLayers_ItemClick(hierarchySublayers[e]);
                            }
                            else
                            {
                                DialogAlert.Show(this, QuarevikAMCaption.Get("GIS", "MsgSyncLayerPermission") + " " + hierarchySublayers[e].ShapeFileName + ".", "Warning");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void listOfflineMapLayers_ItemClick(AssetShapeFileVM selectedLayer)
        {
            // Taps change the selection only while neither map nor layers are offline and the row
            // is not a group header; other taps are ignored.
            if (!Config.isMapOffline && !Config.isLayerOffline && !selectedLayer.isParent)
            {
                // Membership is tested on the ShapeFileID and ResourceDefinition pair, not on the
                // row object.
                if (selectedOfflineLayers.Any(layer => layer.ShapeFileID == selectedLayer.ShapeFileID && layer.ResourceDefinition == selectedLayer.ResourceDefinition))
                {
                    selectedOfflineLayers.Remove(selectedLayer);
                }
                else
                {
                    selectedOfflineLayers.Add(selectedLayer);
                }

                // The adapter is refreshed so checked states follow the new selection.
                adapter.UpdateList(hierarchySublayers, selectedOfflineLayers);
            }
        }

        private void GetOfflineLayerPreferences()
        {
            // The selection is reset first, so a read or parse failure leaves it empty.
            selectedOfflineLayers = new List<AssetShapeFileVM>();

            try
            {
                // The saved selection is a JSON list under the Config.OfflineLayers preference
                // key; a null result leaves the selection empty.
                List<AssetShapeFileVM> layers = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(Xamarin.Essentials.Preferences.Get(Config.OfflineLayers, string.Empty));

                if (layers != null)
                {
                    foreach (var layer in layers)
                    {
                        selectedOfflineLayers.Add(layer);
                    }                    
                }
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only an accepted result from the basemap screen opened with code 654 is handled.
                if (resultCode == Result.Ok && requestCode == 654)
                {
                    try
                    {
                        // A missing or blank basemap value keeps this screen open; otherwise it is
                        // passed to MainActivity and the screen closes.
                        if (data != null && !string.IsNullOrWhiteSpace(data.GetStringExtra("offlinebasemap")))
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            intent.PutExtra("offlinebasemap", data.GetStringExtra("offlinebasemap"));
                            SetResult(Result.Ok, intent);
                            Finish();
                        }
                    }
                    catch (Exception ex)
                    {
                        var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                }
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
