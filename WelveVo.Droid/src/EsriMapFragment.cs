/*
 * Hosts a GIS map screen. It places a GisFragment inside mapFrameLayout, loads it with the current
 * record for the module taken from MainActivity, and surrounds it with a toolbar that offers
 * address search, refresh and save for the selection tools, and an options bottom sheet.
 * OnCreateView runs SetToolBar, SetSearchView and DisplayMap in that order, because the later two
 * use views found by the first. Child screens for selection tools, asset editing and offline
 * downloads report back through OnActivityResult by request code, which then drives the
 * GisFragment. The position field, Config offline flags and Preferences entries for geodatabase
 * files are the state these paths share.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Tasks;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Android.Views.ViewGroup;
using Android.Support.V7.App;
using Android.Content;
using static Android.Widget.AdapterView;

namespace WelveVo.Droid
{
    public class EsriMapFragment : BaseGisFragment
    {

        /// <summary>
        /// Passed to GisFragment.CheckIfEsriMapEnabled together with moduleName when DisplayMap
        /// decides whether to load record data into the map.
        /// </summary>
        public string viewPermission = "";
        /// <summary>
        /// Index of the selection tool last chosen in ItemSelected; -1 means no tool is active.
        /// Refresh, save and back all check it before acting.
        /// </summary>
        private int position = -1;
        /// <summary>
        /// Latest address suggestions, replaced by each SearchAddressAsync result. A dropdown pick
        /// must appear here to be applied, and when address validation is on, a typed query must
        /// match one entry ignoring case.
        /// </summary>
        private List<string> TempAddressSuggestions = new List<string>();
        public ServiceRequestVM serviceRequestVM;
        /// <summary>
        /// Company option text; address validation is on only when it equals "true" ignoring case.
        /// A null or empty value leaves validation off.
        /// </summary>
        private string validateGISAddress = "false";
        /// <summary>
        /// Used to debounce the address lookup: each text change removes pending callbacks before
        /// posting a new delayed search.
        /// </summary>
        private Handler mHandler = new Handler();
        private WorkOrderVM newWO;
        /// <summary>
        /// Gates the save icon together with position; EnabledSave keeps it in step with
        /// txtSave.Enabled.
        /// </summary>
        public bool saveEnabled;
        private LinearLayout llLayer, llBaseMap, llDownload, llSelection, llCancel;
        private TextView txtLayer, txtBaseMap, txtDownload, txtSelection, txtCancel;
        private LinearLayout llOption, llcancel;
        private BottomSheetDialog mBottomDialogNotificationAction;
        private Android.Support.V7.Widget.SearchView.SearchAutoComplete searchAutoComplete;
        private GisFragment gisFragment;
        private FrameLayout frameLayout;
        private TextView txtBack, txtSave, txtActionDone, txt_title, txtRefresh;
        private Android.Support.V7.Widget.Toolbar toolbar;
        public Android.Support.V7.Widget.SearchView searchView;
        private ArrayAdapter<string> suggestionAdapter;
        /// <summary>
        /// True after a query has been applied or picked. Typing the same text as
        /// gisFragment.searchFilter then does not start another suggestion lookup.
        /// </summary>
        private bool querySubmitted;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated first so that the frame, toolbar and search view can be found
            // before the map fragment is added.
            View view = inflater.Inflate(Resource.Layout.custom_esri_map_fragment, container, false);

            // Set the view for the Map View
            try
            {
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.mapFrameLayout);

                // Must run before SetSearchView, which uses the searchView field found here, and
                // before DisplayMap, which may show txtBack.
                SetToolBar(view);
                SetSearchView();


                DisplayMap();

            }
            catch (Exception ex)
            {
                // Any failure during setup is shown as an error dialog, and the inflated view is
                // still returned so the fragment does not crash.
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        /// <summary>
        /// Detail mode shows only the back arrow (a work order's map also the options menu, whose
        /// selection tools add assets to the order), and list mode shows only the options menu. Save
        /// and the options icon start disabled and are enabled later through EnabledSave and
        /// EnabledActionIcon.
        /// </summary>
        private void SetToolBar(View view)
        {
            try
            {
                searchView = view.FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.searchMAccountView);
                txtActionDone = view.FindViewById<TextView>(Resource.Id.txtActionDone);
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtActionDone, Resource.String.icon_ellipse_v, Resource.Color.white, 24, "quarevik.ttf");
                // The options icon stays disabled until EnabledActionIcon(true) is called.
                txtActionDone.Enabled = false;
                txt_title = view.FindViewById<TextView>(Resource.Id.txt_title);
                txt_title.SetBackgroundColor(Android.Graphics.Color.White);
                txt_title.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.white));
                txt_title.Text = QuarevikAMCaption.Get("Common", "TitleGIS");
                txtBack = view.FindViewById<TextView>(Resource.Id.txtBack);
                txtBack.SetCompoundDrawables(new FontDrawable(Activity, QuarevikFont.Quarevik_Chevron_Left2, Android.Graphics.Color.Black, 24, "quarevik.ttf"), null, null, null);

                if(isDetail)
                {
                    txtActionDone.Visibility = moduleName == "WorkOrder" ? ViewStates.Visible : ViewStates.Gone;
                    txtBack.Visibility = ViewStates.Visible;
                }
                else
                {
                    txtActionDone.Visibility = ViewStates.Visible;
                    txtBack.Visibility = ViewStates.Gone;
                }
                txtSave = view.FindViewById<TextView>(Resource.Id.txtSave);
                txtSave.SetCompoundDrawables(new FontDrawable(Activity, QuarevikFont.Save, Android.Graphics.Color.Black, 24, "quarevik.ttf"), null, null, null);
                txtSave.Enabled = false;
                txtRefresh = view.FindViewById<TextView>(Resource.Id.txtRefresh);
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtRefresh, Resource.String.icon_refresh, Resource.Color.white, 24, "quarevik.ttf");
                // Refresh runs the active tool again with reload set, then resets the map. When no
                // tool is selected (position -1), it only resets the map.
                txtRefresh.Click += async (sender, e) =>
                {
                    // The progress dialog is dismissed on both the success path and the error
                    // path, so it never stays on screen after an exception.
                    var progress = ProgressBarLoader.show(Activity, "Please wait...");
                    try
                    {
                        if (position != -1)
                        {
                            ItemSelected(position, 0, true);
                        }
                        await gisFragment.ResetMap();
                        ProgressBarLoader.Dismiss(progress);
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progress);
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // While the map is still loading, taps on the options icon are ignored, so the
                // bottom sheet cannot act on a half-built map.
                txtActionDone.Click += (sender, e) =>
                 {
                     try
                     {
                         if(!gisFragment.isMapLoading)
                         {
                             ShowBottomdialog();
                         }
                     }
                     catch (Exception ex)
                     {
                         var err = QuarevikAMExceptionHelper.Handle(ex);
                         DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                     }
                 };

                // Save calls ItemSelected with txtSave.Id. For tool 7 that saves the map, and for
                // other tools it runs the tool again. Save is then disabled in every case, because
                // EnabledSave defaults to false, and stays disabled until enabled again.
                txtSave.Click += (sender, e) =>
                {
                    try
                    {
                        if (saveEnabled && position != -1)
                        {
                            ItemSelected(position, txtSave.Id);
                        }
                        EnabledSave();
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Back clears the drawn graphics. With a tool active it reopens the tool picker
                // using request code 746; otherwise it asks MainActivity to swap its view. In any
                // other host activity, only the graphics are cleared.
                txtBack.Click += (sender, e) =>
                {
                    try
                    {
                        gisFragment.ClearMapGraphics();

                        if (position != -1)
                        {

                            Intent intent = new Intent(Activity, typeof(SelectionToolsActivity));
                            StartActivityForResult(intent, 746);
                        }
                        else if (Activity is MainActivity)
                        {
                            ((MainActivity)Activity).ReplaceView();
                        }
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetSearchView()
        {
            try
            {
                // The company option is read once at setup and is not reloaded while the screen
                // stays open.
                validateGISAddress = lookupService.GetCompanyOption("ValidateGISAddress");
                // Address search needs the online locator, so the search box is hidden while the
                // map is offline. DeleteMap shows it again.
                if(Config.isMapOffline)
                {
                    searchView.Visibility = ViewStates.Gone;
                }
                searchAutoComplete = (Android.Support.V7.Widget.SearchView.SearchAutoComplete)searchView.FindViewById(Resource.Id.search_src_text);
                ImageView searchCloseButton = (ImageView)searchView.FindViewById(Resource.Id.search_close_btn);
                // The close button only empties the text. Because the new text is empty, the
                // text-change handler starts no lookup.
                searchCloseButton.Click += (sender, e) =>
                {
                    searchView.SetQuery(string.Empty, false);
                };

                // Only rows present in the latest suggestion list are used. Setting the query with
                // submit true fires QueryTextSubmit, and because searchFilter already equals the
                // text, the resulting text change does not trigger another lookup.
                searchAutoComplete.ItemClick += async (sender, e) =>
                {
                    try
                    {
                        TextView textView = (TextView)e.View;
                        if (!string.IsNullOrWhiteSpace(textView.Text) && TempAddressSuggestions.Contains(textView.Text))
                        {
                            gisFragment.searchFilter = textView.Text;
                            querySubmitted = true;
                            searchView.SetQuery(textView.Text, querySubmitted);
                        }
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // toolbar associate search view
                searchView.DispatchSetActivated(true);
                // Expanding the search view and then clearing focus keeps the box open without
                // bringing up the keyboard when the screen opens.
                searchView.OnActionViewExpanded();
                searchView.ClearFocus();
                searchView.QueryHint = QuarevikAMCaption.Get("Common", "LblSearchAddress");
                // After a submit, querySubmitted stays true only while the text still equals
                // searchFilter; any edit clears it. Non-empty, unsubmitted text cancels any
                // pending lookup and schedules a new one 4000 ms later. For example, typing "Ma"
                // and then "Main" within four seconds results in a single search for "Main".
                searchView.QueryTextChange += (s, e) =>
                {
                    try
                    {
                        if (querySubmitted)
                            querySubmitted = (e.NewText != gisFragment.searchFilter) ? false : true;
                        if (!string.IsNullOrEmpty(e.NewText) && !querySubmitted)
                        {
                            mHandler.RemoveCallbacksAndMessages(null);
                            mHandler.PostDelayed(() => { SearchAddressAsync(e.NewText); }, 4000);
                        }
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                // Submitting does nothing when the map fragment is missing or the query is empty.
                searchView.QueryTextSubmit += (s, e) =>
                {
                    searchView.ClearFocus();
                    if (gisFragment != null && !string.IsNullOrEmpty(searchView.Query))
                    {
                        if (!string.IsNullOrEmpty(validateGISAddress) && validateGISAddress.ToLower() == "true")
                        {
                            // With validation on, the query must match one of the latest
                            // suggestions ignoring case. For example, "main st" matches the
                            // suggestion "Main St". Anything else shows the custom error message
                            // for the address field, or a default message when none is set.
                            if (TempAddressSuggestions.Any(p => p.ToLower() == (searchView.Query).ToLower()))
                            {
                                ApplySearch();
                            }
                            else
                            {
                                EntityCaptionVM entityCaptionVM = lookupService.GetEntityCaption("EsriMap", "QuarevikAddress");
                                string ErrMessage = entityCaptionVM != null && !string.IsNullOrEmpty(entityCaptionVM.CustomValMsg) ? entityCaptionVM.CustomValMsg : "Entered address is not valid.";
                                DialogAlert.Show(Activity, ErrMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                            }
                        }
                        else
                        {
                            ApplySearch();
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Closes the dropdown, hands the query to the map as its search filter and runs the
        /// search. querySubmitted is set only after the search completes, so a failed search leaves
        /// later typing free to start new lookups.
        /// </summary>
        private async void ApplySearch()
        {
            try
            {
                ((AutoCompleteTextView)searchAutoComplete).DismissDropDown();
                gisFragment.searchFilter = searchView.Query.ToString();
                await gisFragment.OnApplySearch();
                querySubmitted = true;
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the asset edit screen with the asset serialized to JSON in a bundle under "data".
        /// Its result comes back as request code 35 in OnActivityResult.
        /// </summary>
        internal void WOEditAssetNav(bool isEditFromGis, WorkOrderAssetVM asset)
        {
            Bundle b = new Bundle();
            b.PutBoolean("isEditFromGis", isEditFromGis);
            b.PutString("asset", JsonConvert.SerializeObject(asset));
            Intent intent = new Intent(Activity, typeof(WOEditAssetActivity));
            intent.PutExtra("data", b);
            StartActivityForResult(intent, 35);
        }
        /// <summary>
        /// Looks up suggestions only when the device is online, the map fragment exists and the map
        /// frame is visible. An empty result leaves the previous adapter and dropdown as they were,
        /// but still replaces TempAddressSuggestions, so validation then rejects every typed
        /// address.
        /// </summary>
        private async void SearchAddressAsync(string searchText)
        {
            try
            {
                if (QuarevikAMConnectivity.IsConnected() && gisFragment != null && frameLayout.Visibility == ViewStates.Visible)
                {
                    gisFragment.DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblPleaseWait") + "...");
                    TempAddressSuggestions = await gisFragment.GetAddressSuggestions(searchText);
                    if (TempAddressSuggestions.Count > 0)
                    {
                        suggestionAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SelectDialogItem, TempAddressSuggestions);
                        ((AutoCompleteTextView)searchAutoComplete).Adapter = suggestionAdapter;
                        ((AutoCompleteTextView)searchAutoComplete).ShowDropDown();
                    }
                    gisFragment.HideProgressBar();
                }
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// A new bottom sheet and view are built on each tap. InItViews wires the row handlers
        /// before mBottomDialogNotificationAction is assigned, which works because those handlers
        /// only read the field when tapped.
        /// </summary>
        private void ShowBottomdialog()
        {
            try
            {
                var view = LayoutInflater.Inflate(Resource.Layout.bottom_dialog_gis, null);
                InItViews(view);

                llOption = view.FindViewById<LinearLayout>(Resource.Id.llOption);
                llcancel = view.FindViewById<LinearLayout>(Resource.Id.llcancel);

                CustomColor.SetLLBackground(Activity, llOption, Android.Graphics.Drawables.ShapeType.Rectangle, 15, Resource.Color.lightGraySolidColor, Resource.Color.lightGraySolidColor, 0);

                CustomColor.SetLLBackground(Activity, llcancel, Android.Graphics.Drawables.ShapeType.Rectangle, 15, Resource.Color.lightGraySolidColor, Resource.Color.lightGraySolidColor, 0);
                mBottomDialogNotificationAction = new Android.Support.Design.Widget.BottomSheetDialog(Activity);
                mBottomDialogNotificationAction.SetContentView(view);
                mBottomDialogNotificationAction.Show();

                // Clearing the default sheet background lets the rounded gray panels of the layout
                // show without a square backdrop.
                var bottomSheet = mBottomDialogNotificationAction.FindViewById<Android.Widget.FrameLayout>(Resource.Id.design_bottom_sheet);
                if (bottomSheet != null) bottomSheet.Background = null;
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Binds the bottom sheet rows to fields and wires their taps. Every row except Cancel
        /// first closes the sheet and then starts its action.
        /// </summary>
        private void InItViews(View view)
        {
            try
            {
                llLayer = view.FindViewById<LinearLayout>(Resource.Id.llLayer);
                llBaseMap = view.FindViewById<LinearLayout>(Resource.Id.llBaseMap);
                llDownload = view.FindViewById<LinearLayout>(Resource.Id.llDownload);
                llSelection = view.FindViewById<LinearLayout>(Resource.Id.llSelection);
                llCancel = view.FindViewById<LinearLayout>(Resource.Id.llcancel);
                txtLayer = view.FindViewById<TextView>(Resource.Id.txtLayer);
                txtBaseMap = view.FindViewById<TextView>(Resource.Id.txtBaseMap);
                txtDownload = view.FindViewById<TextView>(Resource.Id.txtOffline);
                txtSelection = view.FindViewById<TextView>(Resource.Id.txtSelection);
                txtCancel = view.FindViewById<TextView>(Resource.Id.txtCancel);

                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtLayer, Resource.String.icon_gis_layer, Resource.Color.black, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtBaseMap, Resource.String.icon_gis_basemap, Resource.Color.black, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtDownload, Resource.String.icon_download, Resource.Color.black, 20, "quarevik.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtSelection, Resource.String.icon_gis_selection, Resource.Color.black, 20, "quarevik.ttf");
                // Layer and basemap rows act only when the map fragment exists; otherwise the tap
                // does nothing and the sheet stays open.
                llLayer.Click += (sender, e) =>
                {
                    if (gisFragment != null)
                    {
                        mBottomDialogNotificationAction.Cancel();
                        gisFragment.AddLayers();
                    }
                };
                llBaseMap.Click += (sender, e) =>
                {
                    if (gisFragment != null)
                    {
                        mBottomDialogNotificationAction.Cancel();
                        gisFragment.AddGisBaseMapAsync();
                    }
                };
                llCancel.Click += (sender, e) =>
                {
                    try
                    {
                        mBottomDialogNotificationAction.Cancel();
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // user clicked on download layer pref
                llDownload.Click += (sender, e) =>
                {
                    try
                    {
                        mBottomDialogNotificationAction.Cancel();
                        if (gisFragment != null && !gisFragment.IsLayersLoading && !gisFragment.isMapLoading)
                        {
                            var parentLayers = gisFragment.gisLayers.Where(g => g.FeatureService == true).ToList();
                            var childLayers = gisFragment.gisLayers.Where(g => g.isParent == true).ToList();
                            Bundle b = new Bundle();
                            b.PutString("srVM", JsonConvert.SerializeObject(gisFragment.serviceList));
                            b.PutString("localFeatureTables", JsonConvert.SerializeObject(localFeatureTables.ToList()));
                            Intent intent = new Intent(Activity, typeof(DownloadOfflineMapLayersActivity));
                            intent.PutExtra("data", b);
                            StartActivityForResult(intent, 456);
                            return;
                        }
                        else
                        {
                            DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "LblFeatureBeingApplied"), QuarevikAMCaption.Get("Common", "LblPleaseWait"));
                        }
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Shows the back arrow before opening the tool picker, so the user can return from
                // a tool. A cancelled picker hides it again in OnActivityResult.
                llSelection.Click += (sender, e) =>
                {
                    try
                    {
                        txtBack.Visibility = ViewStates.Visible;
                        mBottomDialogNotificationAction.Cancel();
                        Intent intent = new Intent(Activity, typeof(SelectionToolsActivity));
                        StartActivityForResult(intent, 746);
                    }
                    catch (Exception ex)
                    {
                        var err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Despite its name, this sets enabled state: a true argument disables the row and dims it
        /// to half opacity, and false enables it at full opacity.
        /// </summary>
        private void SetLinearLayoutVisibility(LinearLayout view, bool isAvailable)
        {
            view.Enabled = !isAvailable;
            if (isAvailable)
            {
                view.Alpha = .5f;
            }
            else
            {
                view.Alpha = 1;
            }
        }

        /// <summary>
        /// Creates the map fragment and, when a module is set and the map is enabled and configured
        /// for it, copies the matching record from MainActivity. The fragment is attached whether
        /// or not that configuration step ran.
        /// </summary>
        private void DisplayMap()
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                if (string.IsNullOrWhiteSpace(moduleName))
                {
                    gisFragment = new GisFragment(string.Empty);
                }
                else
                {
                    gisFragment = new GisFragment(moduleName);
                    // Both checks must pass; otherwise the fragment is still shown, but without
                    // record data, detail flag or module name.
                    if (gisFragment.CheckIfEsriMapEnabled(moduleName, viewPermission) && gisFragment.CheckIfEsriSettingsAvailable())
                    {
                        var mainActivity = Activity as MainActivity;
                        gisFragment.isDetail = isDetail;
                        gisFragment.moduleName = moduleName;
                        switch (moduleName)
                        {
                            case "ServiceRequest":
                                gisFragment.serviceRequest = mainActivity.srVM;
                                break;
                            case "WorkOrder":
                                // In list mode, the work order list is rebuilt to hold only the
                                // current order, so the map plots that single record. The back
                                // arrow is shown so the user can leave.
                                if (!isDetail)
                                {
                                    txtBack.Visibility = ViewStates.Visible;
                                    gisFragment.workOrders.Clear();
                                    gisFragment.workOrders.Add(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(mainActivity.woVM));
                                }
                                gisFragment.workOrder = mainActivity.woVM;
                                break;
                            case "Inspection":
                                if (!isDetail)
                                {
                                    txtBack.Visibility = ViewStates.Visible;
                                    gisFragment.insList.Clear();
                                    gisFragment.insList.Add(InspectionMapper.Map_InspectionVM_InspectionListVM(mainActivity.inspectionVM));
                                }
                                gisFragment.inspection = mainActivity.inspectionVM;
                                break;
                            case "AssetInventory":
                                gisFragment.asset = mainActivity.assetVM;
                                break;
                            // A list entry takes priority: it becomes the single plotted item.
                            // With no list entry but a loaded assessment, the map is switched to
                            // detail mode.
                            case "ConditionAssesment":
                                gisFragment.assessment = mainActivity.assessmentVM;
                                if (mainActivity.caListVM != null)
                                {
                                    gisFragment.assessmentList.Clear();
                                    gisFragment.assessmentList.Add(mainActivity.caListVM);
                                }
                                else if (gisFragment.assessment != null)
                                {
                                    gisFragment.isDetail = true;
                                }
                                break;
                        }

                    }
                }

                // The map fragment is added through this fragment's own manager into
                // mapFrameLayout, under the tag "GisFragment".
                Android.Support.V4.App.FragmentTransaction ft = FragmentManager.BeginTransaction();
                ft.Replace(frameLayout.Id, gisFragment, "GisFragment");
                ft.Commit();
                ProgressBarLoader.Dismiss(progress);

            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Handles results by request code: 35 asset edit, 746 tool picker, 105 work order, 456
        /// offline downloads, 712 forwarded to the map fragment, 810 basemap choice. A cancel
        /// result matters only for 746.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if ((Result)resultCode == Result.Ok)
                {
                    switch (requestCode)
                    {
                        case 35:
                            if (data != null)
                            {
                                // The asset edit screen either asks to open asset detail, passing
                                // the asset as JSON, or returns an updated work order that
                                // replaces the one held by the map.
                                if (data.GetBooleanExtra("AIDetail", false))
                                {
                                    // navigate to wo aidetail
                                    WorkOrderAssetVM workOrderAssetVM = JsonConvert.DeserializeObject<WorkOrderAssetVM>(data.GetStringExtra("_workOrderAsset"));
                                    AIDetailNavigation(workOrderAssetVM);
                                }
                                else 
                                {
                                    if(data.GetStringExtra("workOrder") != null)
                                    {
                                        if (gisFragment != null)
                                        {
                                            gisFragment.workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workOrder"));
                                        }
                                        Toast.MakeText(Activity, QuarevikAMExceptionHelper.Success("Update", "Asset details"), ToastLength.Short).Show();
                                    }
                                }
                            }
                            break;
                        case 746:
                            if (data != null)
                            {
                                // Applies the tool picked at the returned index, with reload set,
                                // and shows its title. A missing index gives -1, which matches no
                                // tool case but still switches the toolbar to tool mode.
                                int position = data.GetIntExtra("position", -1);
                                txt_title.Text = data.GetStringExtra("title");
                                ItemSelected(position, 0, true);

                                IsPlotted = false;
                                isDetail = false;
                            }

                            break;
                        case 105:
                            // replace with work order detail
                            if (data != null && data.GetStringExtra("workorder") != null)
                            {
                                newWO = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workorder"));
                                WODetailNavigation(-1);
                            }
                            break;
                        case 456:
                            if (data != null)
                            {
                                // Only the first non-blank extra acts, in this order: selected
                                // layers, deleted layers, deleted map, offline basemap.
                                if (!string.IsNullOrWhiteSpace(data.GetStringExtra("selectedOfflineLayers")))
                                {
                                    // download local feature layers
                                    var selectedOfflineLayers = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(data.GetStringExtra("selectedOfflineLayers"));
                                    await CreateOfflineLayers(selectedOfflineLayers);
                                }
                                else if (!string.IsNullOrWhiteSpace(data.GetStringExtra("deletedOfflineLayers")))
                                {
                                    // delete local feature layer
                                    DeleteOfflineLayersAsync();
                                }
                                else if (!string.IsNullOrWhiteSpace(data.GetStringExtra("deletedOfflinemap")))
                                {
                                    // After deleting the offline basemap, the online basemap saved
                                    // in Preferences is restored and saved on the map, if one was
                                    // recorded.
                                    DeleteMap();
                                    if (gisFragment != null)
                                    {
                                        gisFragment.baseMap = Preferences.Get("onlinebasemap", string.Empty);
                                        if (!string.IsNullOrWhiteSpace(gisFragment.baseMap))
                                        {
                                            await gisFragment.SaveBaseMap();
                                        }
                                    }
                                }
                                else if (!string.IsNullOrWhiteSpace(data.GetStringExtra("offlinebasemap")))
                                {
                                    var progress = ProgressBarLoader.show(Activity, "Please wait...");
                                    if (gisFragment != null && !string.IsNullOrWhiteSpace(data.GetStringExtra("offlinebasemap")))
                                    {
                                        // The chosen basemap is stored under the "onlinebasemap"
                                        // key, which the deleted-map branch later reads back. The
                                        // offline flags are cleared before the download starts.
                                        Preferences.Set("onlinebasemap", data.GetStringExtra("offlinebasemap"));
                                    }
                                    Config.isMapOffline = false;
                                    Preferences.Set("IsMapOffline", false);
                                    await DownloadMap(data.GetStringExtra("offlinebasemap"));
                                    ProgressBarLoader.Dismiss(progress);
                                }

                            }
                            break;
                        case 712:
                            if (gisFragment != null)
                            {
                                gisFragment.OnActivityResult(requestCode, resultCode, data);
                            }
                            break;
                        case 810:
                            // Reads the extra directly, without checking data for null as the
                            // other cases do.
                            baseMap = data.GetStringExtra("selectedBaseMap");
                            break;
                    }
                }
                else if ((Result)resultCode == Result.Canceled)
                {
                    switch (requestCode)
                    {
                        case 35:
                            break;
                        case 746:
                            txtBack.Visibility = ViewStates.Gone;
                            // If the picker returns no data, or omits "BackPressed" (which
                            // defaults to true), the screen returns to plain map mode: no tab
                            // selected, default title, search and options visible.
                            if (data == null || data.GetBooleanExtra("BackPressed", true))
                            {
                                if (gisFragment != null)
                                {
                                    gisFragment.selectedTabIndex = -1;
                                }
                                IsPlotted = false;
                                txt_title.Text = QuarevikAMCaption.Get("Common", "TitleGIS");
                                isDetail = false;
                                ToggleToolbarIcons(false);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

 
        /// <summary>
        /// Replaces the main content area with the asset detail fragment for the asset's ID. The
        /// transaction is added to the back stack under "EsriMapFragment", so pressing back returns
        /// to the map.
        /// </summary>
        private void AIDetailNavigation(WorkOrderAssetVM woAssetVM)
        {
            try
            {
                Android.Support.V4.App.Fragment defFragment = null;
                defFragment = new AssetDetailFragment(woAssetVM.AssetID);
               
                Activity.SupportFragmentManager.BeginTransaction()
                .AddToBackStack("EsriMapFragment")
                 .Replace(Resource.Id.lytFragment, defFragment, "AssetDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Stores the index in position and then runs the matching map tool. Indexes 4, 5 and any
        /// other unlisted value start no tool, but the toolbar still switches to tool mode and the
        /// add-asset button is still hidden.
        /// </summary>
        private async void ItemSelected(int _position, int btnID = 0, bool reload = false)
        {
            position = _position;
            if (gisFragment != null)
            {
                switch (position)
                {
                    case 0:
                        gisFragment.PointClicked();
                        break;
                    case 1:
                        gisFragment.MultiPointClickedAsync(reload);
                        break;
                    case 2:
                        gisFragment.PolygonClickedAsync(reload);
                        break;
                    case 3:
                        gisFragment.CreateSRClicked();
                        break;
                    case 6:
                        gisFragment.GisAttributeClicked();
                        break;
                    case 7:
                        // Tool 7 saves only when called from the save icon; from the picker or
                        // refresh, it loads feature layers instead.
                        if(btnID == txtSave.Id)
                        {
                            gisFragment.SaveMapClick();
                        }
                        else
                        {
                            gisFragment.GetFeatureLayers();
                        }
                        break;
                    case 8:
                        // edit attribute
                        gisFragment.GisEditAttributeClicked();
                        break;
                }
                ToggleToolbarIcons(true, position);
                gisFragment.btnAddAsset.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// In tool mode, refresh is shown and search and options are hidden; save is hidden only
        /// for tool 0. Otherwise the normal search and options toolbar returns.
        /// </summary>
        private void ToggleToolbarIcons(bool selectionToolBar, int position = -1)
        {
            try
            {
                if(selectionToolBar)
                {
                    txtRefresh.Visibility = ViewStates.Visible;
                    if(position==0)
                    {
                        txtSave.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        txtSave.Visibility = ViewStates.Visible;
                    }
                    txtActionDone.Visibility = ViewStates.Gone;
                    searchView.Visibility = ViewStates.Gone;
                }
                else
                {
                    txtRefresh.Visibility = ViewStates.Gone;
                    txtSave.Visibility = ViewStates.Gone;
                    txtActionDone.Visibility = ViewStates.Visible;
                    searchView.Visibility = ViewStates.Visible;
                    position = -1;
                }
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Saves the map offline only at an approved zoom level; at any other level the method just
        /// closes its progress dialog. User layers are processed and applied before saving, so the
        /// saved map includes them.
        /// </summary>
        public async Task DownloadMap(string basemap)
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // get objects in current extent and add parameters
                if (gisFragment.IsApprovedZoomlevel())
                {
                    // create objects in current extent in local geodatabse
                    await gisFragment.ProcessUserPrefLayers();
                    gisFragment.SetUserLayers(gisFragment.userLayers);
                    await gisFragment.SaveMapOffline(basemap);
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }


        /// <summary>
        /// Clears the offline map flags, deletes the local basemap file if present, and shows the
        /// search box again.
        /// </summary>
        public async void DeleteMap()
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                Config.isMapOffline = false;
                Preferences.Set("IsMapOffline", false);
                if (File.Exists(gisFragment.localBaseMapPath))
                {
                    File.Delete(gisFragment.localBaseMapPath);
                    // When layers are also offline, the geodatabase map is rebuilt from
                    // Preferences entries keyed "GeoDatabase" plus each resource definition. Only
                    // files that still exist are opened, and duplicate keys are skipped. If the
                    // basemap file was already gone, this step does not run.
                    if (Config.isLayerOffline)
                    {
                        gisFragment.geoDatabases = new Dictionary<string, Geodatabase>();
                        // reopen local geodatabases
                        foreach (var userlayer in gisFragment.userLayers)
                        {
                            var geoDb = Preferences.Get("GeoDatabase" + userlayer.ResourceDefinition, string.Empty);
                            if (File.Exists(geoDb))
                            {
                                Geodatabase localGeodatabase = await Geodatabase.OpenAsync(geoDb);
                                if (!gisFragment.geoDatabases.ContainsKey(userlayer.ResourceDefinition))
                                {
                                    gisFragment.geoDatabases.Add(userlayer.ResourceDefinition, localGeodatabase);
                                }
                            }
                        }
                    }
                }
                searchView.Visibility = ViewStates.Visible;
                ProgressBarLoader.Dismiss(progress);

            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A null or empty selection does nothing except show and dismiss the progress dialog.
        /// </summary>
        private async Task CreateOfflineLayers(List<AssetShapeFileVM> selectedOfflineLayers = null)
        {
            var progress = ProgressBarLoader.show(Activity, "Downloading Geodatabase, This might take a while....");
            try
            {
                if (selectedOfflineLayers != null && selectedOfflineLayers.Any())
                {
                    // Offline data covers only the map's visible extent at this moment. The
                    // selection is saved to Preferences so later deletion knows which files to
                    // remove.
                    await CommonBaseGis.CreateOfflineData(gisFragment.mapView.VisibleArea.Extent, selectedOfflineLayers);
                    SetOfflineLayerPreferences(selectedOfflineLayers);
                    gisFragment.IsLayersLoaded = false;
                    Config.isLayerOffline = true;
                    Preferences.Set("IsLayerOffline", true);
                    gisFragment.isMapOffline = true;
                    // Feature tables and layer lookups are reset before reopening, but the
                    // existing geodatabase map is kept, so entries already present are not
                    // replaced.
                    gisFragment.localFeatureTables = new Dictionary<string, GeodatabaseFeatureTable>();
                    gisFragment.featureLayerDict = new Dictionary<long, FeatureLayer>(); // layerid and its feature layer

                    foreach (var userlayer in gisFragment.userLayers)
                    {
                        var geoDb = Preferences.Get("GeoDatabase" + userlayer.ResourceDefinition, string.Empty);
                        if (File.Exists(geoDb))
                        {
                            Geodatabase localGeodatabase = await Geodatabase.OpenAsync(geoDb);
                            if (!gisFragment.geoDatabases.ContainsKey(userlayer.ResourceDefinition))
                            {
                                gisFragment.geoDatabases.Add(userlayer.ResourceDefinition, localGeodatabase);
                            }
                        }
                    }
                    // The map is rebuilt only after every available geodatabase has been opened,
                    // so it can use the local tables.
                    await gisFragment.InitializeMap();
                }
                ProgressBarLoader.Dismiss(progress);

            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Deletes the geodatabase file for each layer recorded in Preferences, saves an empty list
        /// in its place, clears the offline flags and reloads the layers from the online source.
        /// </summary>
        private async void DeleteOfflineLayersAsync()
        {
            try
            {
                try
                {
                    Preferences.Set("IsLayerOffline", false);
                    var prefItems = Preferences.Get(Config.OfflineLayers, string.Empty);
                    var onlineShapefiles = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(prefItems);
                    foreach (AssetShapeFileVM shp in onlineShapefiles)
                    {
                        var geoDb = Preferences.Get("GeoDatabase" + shp.ResourceDefinition, string.Empty);
                        // delete geodatabases
                        if (File.Exists(geoDb))
                        {
                            File.Delete(geoDb);
                        }
                    }

                    List<AssetShapeFileVM> selectedOfflineLayers = new List<AssetShapeFileVM>();
                    SetOfflineLayerPreferences(selectedOfflineLayers);
                    var now = CommonBaseGis.GetTimestamp(DateTime.Now);
                    // reset layers
                    gisFragment.IsLayersLoaded = false;
                    gisFragment.isMapOffline = false;
                    Config.isLayerOffline = false;
                    await gisFragment.ReloadLayers();
                }
                catch (Exception ex)
                {
                    var err = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Calling it with no argument disables save. The flag and the icon state are always set
        /// together.
        /// </summary>
        internal void EnabledSave(bool value = false)
        {
            saveEnabled = value;
            txtSave.Enabled = value;
        }

        /// <summary>
        /// Stores the list as indented JSON under Config.OfflineLayers. DeleteOfflineLayersAsync
        /// reads this key to find the files to delete.
        /// </summary>
        private void SetOfflineLayerPreferences(List<AssetShapeFileVM> selectedOfflineLayers)
        {
            try
            {
                string items = JsonConvert.SerializeObject(selectedOfflineLayers, Newtonsoft.Json.Formatting.Indented);
                Preferences.Set(Config.OfflineLayers, items);
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the detail screen for newWO, which must already be set by request 105. It is added
        /// to the back stack under "EsriMapFragment", so pressing back returns to the map.
        /// </summary>
        private void WODetailNavigation(int position)
        {
            try
            {
                Android.Support.V4.App.Fragment defFragment;
                if (position == -1)
                {
                    defFragment = new WODetailFragment(newWO.WOID);
                }
                else
                {
                    defFragment = new WODetailFragment(newWO.WOID);
                }

                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("EsriMapFragment").Replace(Resource.Id.lytFragment, defFragment, "WorkOrderDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets Enabled and Clickable together on the options icon, which SetToolBar creates
        /// disabled.
        /// </summary>
        internal void EnabledActionIcon(bool v)
        {
            txtActionDone.Enabled = v;
            txtActionDone.Clickable = v;
        }
    }
}
