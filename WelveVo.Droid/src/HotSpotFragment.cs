/*
 * Shows a full-height bottom sheet that acts as a quick-action hub over MainActivity. From it the
 * user can search assets, service requests or work orders, start a new record, open the scanner,
 * help or settings screens, jump to condition, map or inspection lists, and switch between offline
 * and online mode. Each action swaps a fragment into MainActivity's FragmentSpace, resets
 * MainActivity's navigation item and dismisses the sheet. Going offline first initialises every
 * service, then downloads and caches data concurrently. Going online authenticates and syncs the
 * queue, and both directions persist Config.IS_OFFLINE and reload the activity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.BottomNavigation;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Portal;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Services;
using Xamarin.Essentials;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid {
    /// <summary>
    /// Registers itself as the dialog's show listener so it can force the sheet to full height once
    /// the dialog's views exist.
    /// </summary>
    public class HotSpotFragment : BottomSheetDialogFragment, IDialogInterfaceOnShowListener {
        /// <summary>
        /// Whether the map entry in the sheet's bottom navigation may be enabled; it is combined
        /// with the stored map preference in SetNavigationIcons.
        /// </summary>
        private bool isGisEnabled = true;

        RadioGroup radioGroup;
        RadioButton btnAsset, btnServiceRequest, btnWorkOrder;
        SearchView searchView;
        ImageView imgLogo, imgScanner, imgOffline, imgHelp, imgSetting;
        RelativeLayout relativeScanner, relativeOffline;
        FloatingActionButton fabSR, fabWO, fabAsset;
        TextView lblOffline, lblOfflineDesc;
        BottomNavigationView bottomNavigation;
        ProgressDialog progress;

        /// <summary>
        /// Shared service singletons, captured once in the constructor and used by GoOffline,
        /// DeleteAllQueueItems and OnOnline.
        /// </summary>
        AssetInventoryService assetService;
        QueueService queueService;
        WarehouseInventoryService warehouseService;
        LookupService lookupService;
        AuthService authservice;
        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;
        InspectionService inspectionService;
        ConditionAssessmentService assessmentService;

        /// <summary>
        /// Android recreates fragments through the parameterless constructor, so this path defaults
        /// to true and relies on OnCreate to restore the real value from Arguments.
        /// </summary>
        public HotSpotFragment() : this(true) {
        }

        /// <summary>
        /// The flag is written both to the field and to the Arguments bundle, so it survives a
        /// recreation in which only the bundle is restored.
        /// </summary>
        public HotSpotFragment(bool _isGisEnabled) {
            isGisEnabled = _isGisEnabled;
            Arguments = new Bundle();
            Arguments.PutBoolean("isGisEnabled", _isGisEnabled);
            warehouseService = WarehouseInventoryService.Instance;
            assetService = AssetInventoryService.Instance;
            lookupService = LookupService.Instance;
            queueService = QueueService.Instance;
            authservice = AuthService.Instance;
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            inspectionService = InspectionService.Instance;
            assessmentService = ConditionAssessmentService.Instance;
        }

        /// <summary>
        /// Reads the flag back from Arguments, keeping the field's current value as the fallback if
        /// the key is absent.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
                isGisEnabled = Arguments.GetBoolean("isGisEnabled", isGisEnabled);
        }

        /// <summary>
        /// The base dialog is cast to BottomSheetDialog, which holds as long as this stays a
        /// BottomSheetDialogFragment.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState) {
            var dialog = (BottomSheetDialog)base.OnCreateDialog(savedInstanceState);
            dialog.SetOnShowListener(this);
            return dialog;
        }

        /// <summary>
        /// Without this, the sheet would open at its default peek height. Setting the peek height
        /// to the full screen height in pixels and forcing the expanded state opens it over the
        /// whole display at once.
        /// </summary>
        public void OnShow(IDialogInterface dialog) {
            var d = (BottomSheetDialog)dialog;
            // design_bottom_sheet is the frame that the support design library's BottomSheetDialog
            // wraps content in; its behavior controls the sheet's height and state.
            var behavior = BottomSheetBehavior.From(d.FindViewById<FrameLayout>(Resource.Id.design_bottom_sheet));
            behavior.PeekHeight = this.Resources.DisplayMetrics.HeightPixels;
            behavior.State = BottomSheetBehavior.StateExpanded;
        }

        /// <summary>
        /// InitViews must run before SetView and before the search handler is attached, because
        /// both of those use the fields InitViews assigns. A failure anywhere here is shown as an
        /// alert, and the inflated view is still returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.fragment_hotspot, container, false);
            try {
                InitViews(view);
                SetView();
                // An empty submitted query is ignored. Otherwise every space is removed before
                // searching, so "PMP 104" becomes "PMP104".
                searchView.QueryTextSubmit += delegate (object s, SearchView.QueryTextSubmitEventArgs e) {
                    if (e.Query != "") {
                        UpdateSearchView(e.Query.Replace(" ", String.Empty));
                    }
                };
            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        /// <summary>
        /// Chooses the target list from the checked radio button and opens it filtered by the
        /// search text. Asset results are added to the back stack under "DashboardFragment";
        /// service request and work order results are not, so Back behaves differently for them. If
        /// no button is checked, no fragment is opened but the sheet is still dismissed.
        /// </summary>
        private void UpdateSearchView(string searchString) {
            try {
                Android.Support.V4.App.Fragment fragment = null;
                MainActivity mainActivity = (MainActivity)Activity;

                switch (radioGroup.CheckedRadioButtonId) {
                    case Resource.Id.btnAsset:
                        // Trim only strips whitespace other than the spaces already removed by the
                        // caller, such as tabs or line breaks.
                        fragment = new AssetListFragment(new List<EntityFilter>(), searchString.Trim());

                        ((MainActivity)Activity).BeginScreenChange()
                           .AddToBackStack("DashboardFragment")
                           .Replace(Resource.Id.FragmentSpace, fragment, "AssetListFragment")
                           .Commit();
                        // Re-reads the activity after the commit; the null-conditional call skips
                        // the navigation reset if the fragment is no longer attached.
                        mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.AssetInventory);
                        break;
                    case Resource.Id.btnServiceRequest:
                        fragment = new SRListFragment(searchString.Trim());
                        ((MainActivity)Activity).BeginScreenChange()
                           .Replace(Resource.Id.FragmentSpace, fragment, "SRListFragment")
                           .Commit();
                        mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.ServiceRequest);
                        break;
                    case Resource.Id.btnWorkOrder:
                        fragment = new WorkOrderListFragment(searchString.Trim());
                        ((MainActivity)Activity).BeginScreenChange()
                           .Replace(Resource.Id.FragmentSpace, fragment, "WorkOrderListFragment")
                           .Commit();
                        mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.WorkOrder);
                        break;
                }
                // Dismissal runs after the switch, so the sheet closes whichever module was
                // chosen, including when no case matched.
                Dialog.Dismiss();
            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Looks up every view field from the inflated layout and applies the icons. SetView and
        /// the search handler read these fields, so a lookup that returns null surfaces later as an
        /// exception inside those methods.
        /// </summary>
        private void InitViews(View view) {
            try {
                radioGroup = view.FindViewById<RadioGroup>(Resource.Id.radioGroup);
                btnAsset = view.FindViewById<RadioButton>(Resource.Id.btnAsset);
                btnServiceRequest = view.FindViewById<RadioButton>(Resource.Id.btnServiceRequest);
                btnWorkOrder = view.FindViewById<RadioButton>(Resource.Id.btnWorkOrder);
                lblOffline = view.FindViewById<TextView>(Resource.Id.lblOffline);
                lblOfflineDesc = view.FindViewById<TextView>(Resource.Id.lblOfflineDesc);
                imgLogo = view.FindViewById<ImageView>(Resource.Id.imgLogo);
                fabSR = view.FindViewById<FloatingActionButton>(Resource.Id.fabServiceRequest);
                fabWO = view.FindViewById<FloatingActionButton>(Resource.Id.fabWorkOrder);
                fabAsset = view.FindViewById<FloatingActionButton>(Resource.Id.fabAsset);
                imgScanner = view.FindViewById<ImageView>(Resource.Id.imgScanner);
                imgOffline = view.FindViewById<ImageView>(Resource.Id.imgOffline);
                imgHelp = view.FindViewById<ImageView>(Resource.Id.imgHelp);
                imgSetting = view.FindViewById<ImageView>(Resource.Id.imgSetting);

                relativeScanner = view.FindViewById<RelativeLayout>(Resource.Id.relativeScanner);
                relativeOffline = view.FindViewById<RelativeLayout>(Resource.Id.relativeOffline);

                searchView = view.FindViewById<SearchView>(Resource.Id.searchView);

                // Expanding the search view and then clearing its focus shows the text field open
                // without immediately grabbing focus when the sheet appears.
                searchView.DispatchSetActivated(true);
                searchView.OnActionViewExpanded();
                searchView.ClearFocus();

                bottomNavigation = view.FindViewById<BottomNavigationView>(Resource.Id.bottomNavigation);

                imgLogo.SetImageResource(Resource.Drawable.logo);
                // The logo tint signals the current mode: red while offline and dark blue while
                // online.
                if (Config.IS_OFFLINE) {
                    imgLogo.ImageTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.red, null));
                } else {
                    imgLogo.ImageTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.darkBlue, null));
                }


                // The three add buttons share the same plus glyph in white at size 18.
                FontIcons.SetFabImageDrawable(Activity, fabSR, Resource.String.Icon_Plus, Resource.Color.white, 18);
                FontIcons.SetFabImageDrawable(Activity, fabWO, Resource.String.Icon_Plus, Resource.Color.white, 18);
                FontIcons.SetFabImageDrawable(Activity, fabAsset, Resource.String.Icon_Plus, Resource.Color.white, 18);

                FontIcons.SetIconForImageView(Activity, imgScanner, Resource.String.Icon_QR_Code, Resource.Color.darkBlue, 12);
                FontIcons.SetIconForImageView(Activity, imgHelp, QuarevikFont.Quarevik_Help, Resource.Color.darkBlue, 40);
                FontIcons.SetIconForImageView(Activity, imgSetting, QuarevikFont.Quarevik_Setup, Resource.Color.darkBlue, 40);
                FontIcons.SetIconForImageView(Activity, imgOffline, Resource.String.Icon_Cloud_Computing, Resource.Color.darkBlue, 12);


            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Sets the initial radio choice and the mode-dependent labels, then attaches every click
        /// handler. Each handler catches its own exceptions and shows them as an alert, so one
        /// failing action does not affect the others.
        /// </summary>
        private void SetView() {
            try {
                // Asset is preselected so a search always has a module, unless the user changes
                // the choice.
                radioGroup.Check(btnAsset.Id);
                // The offline tile's labels flip with the mode: sync captions while offline,
                // go-offline and cache captions while online.
                lblOffline.Text = Config.IS_OFFLINE ? QuarevikAMCaption.Get("Common", "BtnSync") : QuarevikAMCaption.Get("Common", "BtnGoOffline");
                lblOfflineDesc.Text = Config.IS_OFFLINE ? QuarevikAMCaption.Get("Common", "BtnSyncData") : QuarevikAMCaption.Get("Common", "BtnCacheData");
                fabSR.Click += (sender, e) => {
                    try {
                        var ServiceRequestFragment = new SRListFragment("");
                        // The fromHotSpotAddNew flag is set on the list fragment before it is
                        // committed, so the flag is already in place when the list starts.
                        ServiceRequestFragment.fromHotSpotAddNew = true;
                        ((MainActivity)Activity).BeginScreenChange()
                            .Replace(Resource.Id.FragmentSpace, ServiceRequestFragment, "SRListFragment")
                            .Commit();
                        MainActivity mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.ServiceRequest);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                fabWO.Click += (sender, e) => {
                    try {
                        var fragment = new WorkOrderListFragment("");
                        fragment.fromHotSpotAddNew = true;
                        ((MainActivity)Activity).BeginScreenChange()
                            .Replace(Resource.Id.FragmentSpace, fragment, "WorkOrderListFragment")
                            .Commit();
                        MainActivity mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.WorkOrder);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // The asset add path is the only add button that pushes onto the back stack,
                // matching the asset search path in UpdateSearchView.
                fabAsset.Click += (sender, e) => {
                    try {
                        var fragment = new AssetListFragment(new List<EntityFilter>(), "");
                        fragment.fromHotSpotAddNew = true;
                        ((MainActivity)Activity).BeginScreenChange()
                            .AddToBackStack("DashboardFragment")
                            .Replace(Resource.Id.FragmentSpace, fragment, "AssetListFragment")
                            .Commit();
                        MainActivity mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.AssetInventory);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                relativeScanner.Click += (sender, e) => {
                    try {
                        // The scanner opens the asset tree with fromHotSpotScanner set, not a
                        // separate scanner screen, and highlights the asset inventory navigation
                        // item.
                        var fragment = new AssetTreeFragment();
                        fragment.fromHotSpotScanner = true;
                        ((MainActivity)Activity).BeginScreenChange()
                            .Replace(Resource.Id.FragmentSpace, fragment, "AssetTreeFragment")
                            .Commit();
                        MainActivity mainActivity = (MainActivity)Activity;
                        mainActivity?.ResetNavItem((int)QuarevikAMModules.AssetInventory);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // The handler is async, so the toggle runs without blocking the UI thread.
                // Config.IS_OFFLINE is read at click time, which means the branch follows the
                // current mode even if the labels were set earlier.
                relativeOffline.Click += async (sender, e) => {
                    try {
                        if (Config.IS_OFFLINE) {
                            await OnOnline();
                        } else {
                            await GoOffline();
                        }
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                imgLogo.Click += (sender, e) => {
                    try {
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                imgHelp.Click += (sender, e) => {
                    try {
                        Intent HelpActivity = new Intent(Activity, typeof(HelpActivity));
                        this.StartActivity(HelpActivity);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // Started through the host activity with request code 950, so the result is
                // delivered to the activity's OnActivityResult and not to this fragment, which is
                // dismissed immediately.
                imgSetting.Click += (sender, e) => {
                    try {
                        Intent intent = new Intent(Activity, typeof(SettingLookupActivity));
                        Activity.StartActivityForResult(intent, 950);
                        Dialog.Dismiss();
                    } catch (Exception ex) {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // The handler is attached before SetNavigationIcons runs. An exception rethrown
                // from SetNavigationIcons ends up in this method's catch block.
                bottomNavigation.NavigationItemSelected += BottomNavigation_NavigationItemSelected;
                SetNavigationIcons();

            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Forwards the selected item's id to GisNav, which does the navigation.
        /// </summary>
        private void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e) {
            try {
                GisNav(e.Item.ItemId);
            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Walks every item in the sheet's own bottom navigation and gives the three known items a
        /// gray font icon and an enabled state. Any other item is left untouched.
        /// </summary>
        private void SetNavigationIcons() {
            try {


                for (int i = 0; i < bottomNavigation.Menu.Size(); i++) {
                    var menuItem = bottomNavigation.Menu.GetItem(i);

                    switch (menuItem.ItemId) {
                        case Resource.Id.nav_condition:
                            // Condition assessment needs view permission and online mode, so it is
                            // disabled while offline.
                            menuItem.SetEnabled(QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW) && !Config.IS_OFFLINE);
                            menuItem.SetIcon(new FontDrawable(Activity, QuarevikFont.Quarevik_Condition_Assessment, Color.Gray, 9));
                            break;
                        case Resource.Id.nav_mapview:
                            menuItem.SetIcon(new FontDrawable(Activity, QuarevikFont.Quarevik_GIS, Color.Gray, 9));
                            // The map item needs both the stored "GIS" map preference to equal 1
                            // and the isGisEnabled flag from construction.
                            int isMapEnabled = MapPreferences.IsMapEnabled("GIS");
                            menuItem.SetEnabled(isMapEnabled == 1 && isGisEnabled == true);
                            break;
                        case Resource.Id.nav_inspection:
                            menuItem.SetEnabled(QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW));
                            menuItem.SetIcon(new FontDrawable(Activity, QuarevikFont.Quarevik_Inspection, Color.Gray, 9));
                            break;
                    }

                }
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Dismisses the sheet first, then switches MainActivity's own bottom navigation into an
        /// uncheckable, unlabeled state before deciding on a target. Those changes therefore apply
        /// even when no fragment is opened.
        /// </summary>
        private void GisNav(int id) {
            try {
                Dialog.Dismiss();
                MainActivity mainActivity = (MainActivity)Activity;
                if (mainActivity != null) {
                    Android.Support.V4.App.Fragment fragment = null;
                    var tag = "";
                    // Turns off checkability of menu group 0, so no item in MainActivity's
                    // navigation shows as selected while one of these hotspot screens is shown.
                    mainActivity.bottomNavigation.Menu.SetGroupCheckable(0, false, true);
                    mainActivity.SetNavigationIcons(6);
                    mainActivity.bottomNavigation.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityUnlabeled;

                    // Permissions are checked again here, independently of the enabled states in
                    // SetNavigationIcons. The map item is gated on the "GIS" view permission,
                    // while its enabled state used the map preference instead.
                    switch (id) {
                        case Resource.Id.nav_condition:
                            if (QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW) && !Config.IS_OFFLINE) {
                                tag = "CAListFragment";
                                fragment = new CAListFragment("");
                            }
                            break;
                        case Resource.Id.nav_mapview:
                            if (QuarevikAMPermission.IsUserAllowed("GIS", Config.ACTION_VIEW)) {
                                tag = "EsriMapFragment";
                                fragment = new EsriMapFragment();
                            }
                            break;
                        case Resource.Id.nav_inspection:
                            if (QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW)) {
                                tag = "InspectionListFragment";
                                fragment = new InspectionListFragment("");
                            }
                            break;

                    }

                    // A denied or unknown id leaves fragment null and stops here, with nothing
                    // committed.
                    if (fragment == null)
                        return;

                    ((MainActivity)Activity).BeginScreenChange()
                        .AddToBackStack(mainActivity.tag)
                        .Replace(Resource.Id.FragmentSpace, fragment, tag)
                        .Commit();
                }
            } catch (Exception ex) {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Runs in two phases. First every service's Init (plus custom field tables and lookups) is
        /// awaited together. Then all data downloads run concurrently. Only after both phases
        /// finish are the dashboard stats cached and the offline flag saved, and then the activity
        /// is reloaded.
        /// </summary>
        private async Task GoOffline() {
            try {
                // The progress dialog is kept in a field so the catch blocks here and in
                // DeleteAllQueueItems can dismiss it.
                progress = ProgressBarLoader.show(Activity, "Fetching Data Offline, Please Wait...");
                List<Task> offlineTasks = new List<Task>();

                // The load tasks below are only created after this await, so they never start
                // before the services are initialised.
                await Task.WhenAll(
                     new List<Task>() {
                        queueService.Init(), workOrderService.Init(), serviceRequestService.Init(), assetService.Init(),
                        lookupService.InitCustomFieldTables(), inspectionService.Init(), inspectionService.InitCustomFieldTables(), assessmentService.Init(),
                        lookupService.LoadLookups()
                     }
                 );
                // DeleteAllQueueItems handles its own errors, so a failure there does not fault
                // the combined task and does not stop the switch to offline mode.
                offlineTasks.Add(DeleteAllQueueItems());
                offlineTasks.Add(workOrderService.LoadPagedWorkOrders(new DataSourceRequest(), true, true));
                offlineTasks.Add(serviceRequestService.LoadPagedSRs(new DataSourceRequest(), true, true));
                offlineTasks.Add(warehouseService.OL_LoadParts());
                offlineTasks.Add(assetService.OL_LoadAssets());
                offlineTasks.Add(lookupService.LoadCustomFields());
                offlineTasks.Add(lookupService.LoadCustomFieldOptions());
                offlineTasks.Add(lookupService.LoadEmployeeRoles());
                offlineTasks.Add(inspectionService.LoadPagedInspections(new DataSourceRequest(), true));
                offlineTasks.Add(inspectionService.OL_FetchInsCustomFields());
                offlineTasks.Add(inspectionService.OL_FetchInspectionZones());
                offlineTasks.Add(inspectionService.OL_FetchInsCustomFieldOptions());
                Task offlineMode = Task.WhenAll(offlineTasks);
                // A fault or cancellation in any download is rethrown here and handled by the
                // catch block, which offers a retry.
                await offlineMode;
                if (offlineMode.Status == TaskStatus.RanToCompletion) {
                    // Stats are fetched while still online and stored as JSON under
                    // "DashboardStats", so the dashboard can show them offline.
                    var stats = await lookupService.FetchDashboardStats();
                    Preferences.Set("DashboardStats", JsonConvert.SerializeObject(stats));
                    // The flag is set only after every download succeeded, and it is persisted
                    // under "isOffline" so the mode survives a restart.
                    Config.IS_OFFLINE = true;
                    Preferences.Set("isOffline", Config.IS_OFFLINE);
                    // The recent service request and work order lists are cleared so they hold
                    // nothing from before the offline snapshot.
                    Preferences.Set("RecentServiceRequests", String.Empty);
                    Preferences.Set("RecentWorkOrders", String.Empty);
                    ProgressBarLoader.Dismiss(progress);
                    Dialog.Dismiss();
                    // The activity check guards the cast; when a MainActivity hosts the sheet, its
                    // menu is refreshed and it is reloaded to pick up the new mode.
                    if (Activity is MainActivity) {
                        MainActivity mainActivity = (MainActivity)Activity;
                        mainActivity.InvalidateOptionsMenu();
                        mainActivity.ReloadActivity();
                    }
                } else {
                    ProgressBarLoader.Dismiss(progress);
                    // Shows the offline-load message with a retry callback that runs the whole
                    // two-phase sequence again from the start.
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "MsgOfflineLoad"),
                    QuarevikAMCaption.Get("Common", "TitleError"), "TimeoutException", async () => {
                        await GoOffline();
                    });
                }

            } catch (Exception ex) {
                // Any exception during either phase, including a fault rethrown from the combined
                // download task, dismisses the progress dialog and offers the same retry as the
                // other branch.
                ProgressBarLoader.Dismiss(progress);
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "MsgOfflineLoad"),
                    QuarevikAMCaption.Get("Common", "TitleError"), "TimeoutException", async () => {
                        await GoOffline();
                    });
            }
        }

        /// <summary>
        /// Fetches the queued items and deletes them one at a time by ID, awaiting each deletion
        /// before the next. On any failure it dismisses the shared progress dialog and shows an
        /// alert instead of throwing, so the remaining items are not deleted.
        /// </summary>
        public async Task DeleteAllQueueItems() {
            try {
                IList<QueueDTO> list = await queueService.FetchQueueData();
                foreach (QueueDTO o in list) {
                    await queueService.DeleteQueueItem(o.ID);
                }
            } catch (Exception ex) {
                ProgressBarLoader.Dismiss(progress);
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Only proceeds when a connection is present; otherwise it shows a no-network alert whose
        /// OK button does nothing.
        /// </summary>
        private async Task OnOnline() {
            try {
                if (QuarevikAMConnectivity.IsConnected()) {
                    progress = ProgressBarLoader.show(Activity, "Please wait...");
                    // The offline flag is cleared and saved before authentication and sync, so if
                    // either of them throws, the app is left in online mode with the error shown.
                    Config.IS_OFFLINE = false;
                    Preferences.Set("isOffline", Config.IS_OFFLINE);
                    await authservice.Authenticate();
                    // Syncing runs after authentication, so queued offline changes are sent with a
                    // fresh session.
                    await queueService.SyncData();
                    ProgressBarLoader.Dismiss(progress);
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                    alert.SetMessage(QuarevikAMCaption.Get("Common", "MsgSyncComplete"));
                    alert.SetTitle(QuarevikAMCaption.Get("Common", "LblOfflineMode"));
                    // The OK handler opens ConnectivityActivity, dismisses the sheet and reloads
                    // MainActivity so the screens pick up online mode.
                    alert.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), (senderAlert, args) => {
                        Intent i = new Intent(Activity, typeof(ConnectivityActivity));
                        this.StartActivity(i);
                        Dialog.Dismiss();
                        if (Activity is MainActivity) {
                            MainActivity mainActivity = (MainActivity)Activity;
                            mainActivity.InvalidateOptionsMenu();
                            mainActivity.ReloadActivity();
                        }
                    });
                    // Non-cancelable, so the user has to press OK, and the post-sync steps in that
                    // handler run before the user can continue.
                    alert.SetCancelable(false);
                    Dialog dialog = alert.Create();
                    CustomColor.SetRoundedDialog(Activity, dialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.white, Resource.Color.colorPrimary, 0);
                    dialog.Show();
                } else {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                    // The message comes from the LOGIN_MESSAGES table under
                    // "NO_NETWORK_CONNECTION".
                    alert.SetMessage(Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"]);
                    alert.SetTitle(QuarevikAMCaption.Get("Common", "LblOfflineMode"));
                    alert.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), (senderAlert, args) => {
                    });
                    Dialog dialog = alert.Create();
                    CustomColor.SetRoundedDialog(Activity, dialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.white, Resource.Color.colorPrimary, 0);
                    dialog.Show();
                }
            } catch (Exception ex) {
                // The progress field may be null here if no progress dialog was shown yet, for
                // example when the failure happens before the connectivity branch opens one.
                if (progress != null)
                    ProgressBarLoader.Dismiss(progress);
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Applies the DialogAnimations style to the dialog window each time the fragment starts,
        /// which is after the dialog has been created, so Dialog.Window is available.
        /// </summary>
        public override void OnStart() {
            base.OnStart();
            this.Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimations;
        }
    }
}
