/*
 * Hosts the app's main screen: the bottom navigation swaps module fragments into
 * main_activity_frame, and the toolbar offers an unread-alert badge, logout and, offline only, a
 * hotspot item. OnCreate builds the views, loads the dashboard and registers OneSignal push
 * handlers, while an async step fetches lookups, map settings and GIS permissions before enabling
 * modules through SetModuleView. An arriving push refreshes the badge and, through LoadEntity and
 * UpdateFragmentView, reloads the dashboard, list or detail that may show the pushed record.
 * Screen changes share BeginScreenChange, which removes fragments sitting in other frames. The tag
 * field remembers the module screen so SetNavItem can re-highlight and recolour its bottom item,
 * and back-stack entry names double as the tag of the screen ReplaceView returns to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.BottomNavigation;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Esri.ArcGISRuntime;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.GIS;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Xamarin.Essentials;
using static Android.Widget.SearchView;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace WelveVo.Droid
{
    /// <summary>
    /// Orientation is locked to portrait, and because ConfigChanges lists Orientation the system
    /// hands orientation changes to the running activity instead of recreating it, so fields such
    /// as tag and the saved entity survive them.
    /// </summary>
    [Activity(Label = "QuarevikAM Phone", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        public ServiceRequestVM srVM;
        public WorkOrderVM woVM;
        public AssetVM assetVM;
        public InspectionVM inspectionVM;
        public ConditionAssessmentVM assessmentVM;
        public CAListVM caListVM;

        /// <summary>
        /// Set only inside LoadFragment's switch; a menu id outside that switch leaves both this
        /// and tag at their previous values, and the null check there stops a commit only while
        /// nothing has been assigned yet.
        /// </summary>
        public Android.Support.V4.App.Fragment activefragment;
        GisFragment gisFragment;

        /// <summary>
        /// Set by the first back press and cleared by a callback posted 2000 ms later; a second
        /// press while it is still true finishes the activity.
        /// </summary>
        bool doubleBackPressed;
        /// <summary>
        /// True when the launching intent carries the OnNotificationOpened extra, which
        /// OnNotificationOpened adds when it restarts the activity from the background; OnCreate
        /// then opens the notification list.
        /// </summary>
        bool isNotificationOpn;
        /// <summary>
        /// Static, so every instance sees the one flag; OnResume sets it and OnPause clears it, and
        /// OnNotificationOpened uses it to choose between swapping fragments in place and
        /// restarting the activity.
        /// </summary>
        protected static bool isActivityVisible;

        /// <summary>
        /// Together with stopWatch, remembers the entity last refreshed by a push so LoadEntity can
        /// skip repeats for the same id within 10 seconds; 0 means nothing is remembered.
        /// </summary>
        private int entityIDSaved;
        private string entityTypeSaved = string.Empty;
        /// <summary>
        /// Runs from the moment a push-driven refresh starts; LoadEntity reads its elapsed time to
        /// decide whether entityIDSaved has expired.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// Singleton service instances, fetched once in the constructor and used by the startup,
        /// notification, logout and refresh code below.
        /// </summary>
        AlertService alertService;
        AuthService authService;
        LookupService lookupService;
        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;

        /// <summary>
        /// Public so code outside this class can reach the bottom bar; SetModuleView,
        /// SetNavigationIcons and ResetNavItem all assume its menu is in place, which holds once
        /// OnCreate has found the view.
        /// </summary>
        public BottomNavigationView bottomNavigation;
        public SearchView srchToolbar;
        /// <summary>
        /// Filled by OnCreateOptionsMenu, so these stay null until the toolbar menu has been
        /// created.
        /// </summary>
        public IMenuItem logoutItem;
        public IMenuItem alertItem;
        public IMenuItem goOnline;

        /// <summary>
        /// Action view of the alert menu item, assigned in OnCreateOptionsMenu; RefreshAlert finds
        /// the badge text inside it, so a badge refresh needs the menu to exist first.
        /// </summary>
        View btnAlertView;
        View logOutView;
        FloatingActionButton fabHotSpot;

        /// <summary>
        /// Last unread alert count from alertService; static, so it is shared by all instances and
        /// overwritten by both RefreshAlert and OnCreateOptionsMenu.
        /// </summary>
        static int notificationCount = 0;
        /// <summary>
        /// Tag of the module screen last shown, written by LoadFragment, ReplaceView and
        /// ReplaceDashBoard; SetNavItem maps it to the bottom item to highlight.
        /// </summary>
        public string tag = "";
        /// <summary>
        /// Starts true and is replaced by MapPreferences.IsGISMapEnabled once startup loading
        /// reaches it; each HotSpotFragment gets the value current when it is opened, so one opened
        /// earlier gets true.
        /// </summary>
        bool isGisEnabled = true;

        /// <summary>
        /// Runs before OnCreate and only caches the service singletons, touching no views.
        /// </summary>
        public MainActivity()
        {
            alertService = AlertService.Instance;
            authService = AuthService.Instance;
            lookupService = LookupService.Instance;
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
        }

        /// <summary>
        /// Order matters here: the theme is set before SetContentView, the views are found before
        /// ReloadActivity tints the fab and loads the dashboard, and push handlers are registered
        /// last. Startup loading runs in the async lambda alongside the rest of this method, and a
        /// failure in either part is shown as an error dialog rather than thrown.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Starts App Center with analytics and crash reporting before anything else can
                // fail.
                AppCenter.Start("APP_CENTER_SECRET", typeof(Analytics), typeof(Crashes));
                QuarevikApplication.setContext(this);

                // MenuTheme21 is applied only on API 21 or newer, and before SetContentView so the
                // inflated layout picks it up.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    SetTheme(Resource.Style.MenuTheme21);
                }

                SetContentView(Resource.Layout.activity_main);

                //Get Push notification intent value
                Intent intent = Intent;
                // A normal launch carries no such extra, so the flag stays false.
                if (intent != null)
                    isNotificationOpn = intent.GetBooleanExtra("OnNotificationOpened", false);

                // The async lambda returns control to this method at its first await, so the views
                // below are set up and the dashboard is loaded while lookups are still being
                // fetched; the progress dialog covers that wait.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    ProgressDialog progress = ProgressBarLoader.show(this, "Please wait...");
                    try
                    {
                    //Fetch lookup masters 
                    await lookupService.FetchMasterLookups(true);

                    //Set map preferences
                    MapPreferences.SetMapPreferences();

                    // Overwrites the default true seen by any HotSpotFragment opened before this
                    // point.
                    isGisEnabled = await MapPreferences.IsGISMapEnabled();

                    //Cache offline data
                    authService.SetCachedData();

                    // The ArcGIS license is set before SetMapOptions and before any map fragment
                    // can be created.
                    ArcGISRuntimeEnvironment.SetLicense(Config.EsriLicenseKey);
                    await QuarevikAMMapPreferences.SetMapOptions();

                    //Fetch GIS modules permissions
                    if (!Config.IS_OFFLINE)
                    {
                        // Permissions are fetched only when online and kept as JSON under
                        // GisPermission, so an offline start reads whatever an earlier online
                        // start stored.
                        List<GISLayerPermissionsVM> lstPermission = await lookupService.FetchGISLayerPermissions();
                        Preferences.Set("GisPermission", JsonConvert.SerializeObject(lstPermission));
                    }

                    // By the time this runs, ReloadActivity has usually committed the dashboard;
                    // it is reloaded so it reflects the data fetched above, and its reload
                    // finishes before module items are enabled.
                    var fragment = SupportFragmentManager.FindFragmentByTag("DashboardFragment");
                    if (fragment != null && fragment is DashboardFragment)
                    {
                        await ((DashboardFragment)fragment).ReloadView();
                    }
                    // Bottom items are enabled or disabled by permission only after all the
                    // loading above has completed without error.
                    SetModuleView();
                    ProgressBarLoader.Dismiss(progress);
                    }
                    catch (Exception ex)
                    {
                        // The dialog is dismissed in the catch as well, so a failed lookup does
                        // not leave the screen blocked behind it.
                        ProgressBarLoader.Dismiss(progress);
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                });

                //Change fab colors
                fabHotSpot = FindViewById<FloatingActionButton>(Resource.Id.fabHotSpot);
                fabHotSpot.SetImageResource(Resource.Drawable.hotspotLarge);
                // Only the icon is tinted here; the button's background tint is chosen by
                // ReloadActivity according to online state.
                fabHotSpot.ImageTintList = ColorStateList.ValueOf(Resources.GetColor(Resource.Color.colorPrimaryDark, null));
                // Each click builds a new HotSpotFragment with the isGisEnabled value current at
                // that moment.
                fabHotSpot.Click += delegate
                {
                    //Show Hospot settings
                    var hotSpotFragment = new HotSpotFragment(isGisEnabled);
                    hotSpotFragment.Show(SupportFragmentManager, hotSpotFragment.Tag);
                };

                //Assign bottom navigation event
                bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.btmNav);
                // Each selection goes to LoadFragment and then SetNavItem.
                bottomNavigation.NavigationItemSelected += BottomNavigation_NavigationItemSelected;

                //Initialize Bottom Navigation Icons
                SetNavigationIcons(0);
                // SetNavigationIcons(0) above colours position 0 and grays the rest;
                // ReloadActivity then tints the fab by online state and either loads the dashboard
                // or hands over to LoggedInUsersActivity.
                ReloadActivity();

                //Activate Push Notifications
                ActivateNotifications();

                // The notification list replaces the dashboard on a back-stack entry named
                // DashboardFragment, so ReplaceView, which restores the fragment tagged with the
                // top entry's name, returns to the dashboard. This transaction is committed after
                // the one ReloadActivity made.
                if (isNotificationOpn)
                {
                    // Show Notification view
                    SupportFragmentManager.BeginTransaction().AddToBackStack("DashboardFragment")
                        .Replace(Resource.Id.main_activity_frame, new NotificationFragment(), "NotificationFragment").Commit();
                }
            }
            catch (Exception ex)
            {
                // Like many handlers below, this catch turns the exception into a message with
                // QuarevikAMExceptionHelper.Handle and shows it under the TitleError caption.
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Set Local View
        /// </summary>
        public void SetModuleView()
        {
            try
            {
                // Index i - 1 of this list enables bottom item i, so item 1 follows
                // ServiceRequest, item 2 WorkOrder and item 3 AssetInventory; item 0, the
                // dashboard, is skipped by the loop and keeps its state. Reordering the menu or
                // the list means keeping these two orders aligned.
                List<bool> lstPermission = new List<bool>();
                lstPermission.Add(QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW));
                lstPermission.Add(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW));
                lstPermission.Add(QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW));

                for (int i = 1; i < bottomNavigation.Menu.Size(); i++)
                {
                    bottomNavigation.Menu.GetItem(i).SetEnabled(lstPermission[(i - 1)]);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Activate Push Notifications
        /// </summary>
        private void ActivateNotifications()
        {
            try
            {
                // Called by OneSignal for each push that arrives: the badge refresh is posted to
                // the UI thread, while LoadEntity runs straight away on the calling thread without
                // waiting for it.
                NotificationReceived notificationReceivedhandler = async delegate (OSNotification osNotification)
                {
                    RunOnUiThread(async () =>
                    {
                        await RefreshAlert();
                    });

                    // check if notification is for current entity and update details if yes
                    await LoadEntity(osNotification);
                };

                // OnNotificationOpened runs when the user taps a push; with InFocusDisplaying set
                // to Notification, a push arriving while the app is in front is still shown as a
                // system notification.
                OneSignal.Current.StartInit(Config.ONE_SIGNAL_PHONE_APP_ID).HandleNotificationOpened(delegate (OSNotificationOpenedResult result)
                {
                    OnNotificationOpened();
                })
                .HandleNotificationReceived(notificationReceivedhandler)
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .EndInit();

                // OneSignal reports the player ID and push token; an empty ID is ignored,
                // otherwise both are stored in Preferences, where SetUserDevice reads them, and
                // the device is registered with notifications enabled.
                IdsAvailableCallback idsAvailablehandler = async delegate (string playerID, string pushToken)
                {
                    if (!string.IsNullOrEmpty(playerID))
                    {
                        Preferences.Set("Player_ID", playerID);
                        Preferences.Set("Push_Token", pushToken);
                        await SetUserDevice(true);
                    }
                };

                OneSignal.Current.IdsAvailable(idsAvailablehandler);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Save User device
        /// </summary>
        public async Task SetUserDevice(bool enableNotification)
        {
            try
            {
                UserDeviceVM userDeviceVM = new UserDeviceVM();
                // Nothing is sent until the IdsAvailable callback has stored a player ID, so a
                // call before that point neither saves the device nor changes the OneSignal
                // subscription.
                if (!String.IsNullOrEmpty(Preferences.Get("Player_ID", string.Empty)))
                {
                    userDeviceVM.PlayerID = Preferences.Get("Player_ID", string.Empty);
                    userDeviceVM.Token = Preferences.Get("Push_Token", string.Empty);
                    if (Preferences.Get("UserID", 0) == 0)
                    {
                        userDeviceVM.UserID = 0;
                    }
                    else
                    {
                        userDeviceVM.UserID = Preferences.Get("UserID", 0);
                    }
                    userDeviceVM.DeviceType = (int)DeviceType.Android;
                    // The same flag goes to the server record and to OneSignal's subscription
                    // below: true from the IdsAvailable callback, false from LogOutUser.
                    userDeviceVM.IsEnabled = enableNotification;
                    //Save Player ID with user device
                    await authService.SaveUserDevice(userDeviceVM);

                    //If enableNotifications is false, enable silent notifications instead of recieving notifications
                    OneSignal.Current.SetSubscription(enableNotification);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Callback for OnNotificationOpened method
        /// </summary>
        private void OnNotificationOpened()
        {
            try
            {
                // Also reached from the toolbar alert button. While visible, the notification list
                // is swapped in on a back-stack entry named DashboardFragment;
                // CommitAllowingStateLoss lets this go through even if the callback arrives after
                // the state has been saved.
                if (isActivityVisible)
                {
                    var notificationFrag = new NotificationFragment();
                    BeginScreenChange().AddToBackStack("DashboardFragment")
                        .Replace(Resource.Id.main_activity_frame, notificationFrag, "NotificationFragment").CommitAllowingStateLoss();
                }
                else
                {
                    // In the background, a fresh MainActivity is started with the
                    // OnNotificationOpened extra and this one finishes, so the new instance's
                    // OnCreate opens the notification list.
                    Intent mainActivity = new Intent(this, typeof(MainActivity));
                    mainActivity.PutExtra("OnNotificationOpened", true);
                    StartActivity(mainActivity);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Update Unread count in alert icon
        /// </summary>
        public async Task RefreshAlert()
        {
            try
            {
                //Update Unread count in alert icon
                if (!Config.IS_OFFLINE)
                {
                    notificationCount = await alertService.GetUnreadCount();
                    TextView txtNotificationCount = (TextView)btnAlertView.FindViewById(Resource.Id.txtNotificationCount);
                    txtNotificationCount.Text = notificationCount.ToString();
                    // A zero count hides the badge with Invisible, which keeps its space, whereas
                    // OnCreateOptionsMenu uses Gone; unlike there, counts of 1000 or more are
                    // shown in full.
                    if (notificationCount > 0)
                        txtNotificationCount.Visibility = ViewStates.Visible;
                    else
                        txtNotificationCount.Visibility = ViewStates.Invisible;

                    // PostInvalidate queues a redraw of the alert view so the new text and
                    // visibility appear.
                    btnAlertView.PostInvalidate();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Load fragment view
        /// </summary>
        private async Task LoadEntity(OSNotification osNotification)
        {
            try
            {
                //get parameters from Notification Object
                OSNotificationPayload payload = osNotification.payload;
                // Only pushes whose additional data has an AlertData entry are handled; any other
                // push returns without effect.
                if (payload != null && payload.additionalData != null)
                {
                    //Get alert data from notification
                    object alertData = null;
                    bool iscustomKey = payload.additionalData.TryGetValue("AlertData", out alertData);
                    if (iscustomKey)
                    {
                        //Convert alert data to alert model object
                        Dictionary<string, string> data = new Dictionary<string, string>();
                        // AlertData's text must be a JSON object of string values with EntityID
                        // and EntityType keys; a missing key or a non-numeric EntityID throws and
                        // ends up in the catch below.
                        data = JsonConvert.DeserializeObject<Dictionary<string, string>>(alertData.ToString());
                        var entityid = int.Parse(data["EntityID"]);
                        var entityType = data["EntityType"];
                        //reset stopwatch after 10 seconds
                        if (stopWatch.IsRunning)
                        {
                            double time = stopWatch.Elapsed.TotalSeconds;
                            if (time > 10)
                            {
                                entityIDSaved = 0;
                                stopWatch.Stop();
                            }
                        }
                        //update viewstate if entity id is greater than 0
                        if (entityid > 0)
                        {
                            // Start has no effect on a running watch and matters only when it was
                            // stopped above; a differing id restarts it from zero just below.
                            stopWatch.Start();
                            if (entityid != entityIDSaved)
                            {
                                // Restart zeroes the watch so the 10-second window counts from
                                // this refresh; UpdateFragmentView is async void, so it is started
                                // here without being awaited.
                                stopWatch.Restart();
                                entityIDSaved = entityid;
                                entityTypeSaved = entityType;
                                //Update View
                                UpdateFragmentView(entityid, entityType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Update fragment view 
        /// </summary>
        private async void UpdateFragmentView(int entityID, string entityType)
        {
            // Reloads whichever screen may be showing the pushed record. Any exception here is
            // swallowed without a dialog, unlike the other handlers in this class.
            try
            {
                if (this != null && (MainActivity)this != null)
                {
                    // Only the fragment currently in main_activity_frame is examined; an empty
                    // frame ends the update.
                    var currentFragment = SupportFragmentManager.FindFragmentById(Resource.Id.main_activity_frame);
                    if (currentFragment == null)
                    {
                        return;
                    }
                    if (currentFragment is DashboardFragment)
                    {
                        DashboardFragment dashboardFragment = ((DashboardFragment)currentFragment);
                        //Get dashboard details from realm then update view
                        switch (entityType)
                        {
                            //Work Order
                            case "WO":
                                // On the dashboard, a pushed work order or service request is
                                // fetched again only when it is among the recent records; other
                                // entity types and other ids go straight to ReloadView.
                                List<WorkOrderListVM> recentWorkOrders = workOrderService.FetchRecentWorkOrders();
                                if (recentWorkOrders != null && recentWorkOrders.Any(p => p.WOID == entityID))
                                    await workOrderService.GetWorkOrder(entityID, false);
                                break;
                            //Service Request
                            case "SR":
                                List<ServiceRequestListVM> recentServiceRequests = serviceRequestService.FetchRecentServiceRequests();
                                if (recentServiceRequests != null && recentServiceRequests.Any(p => p.SRID == entityID))
                                    await serviceRequestService.GetServiceRequest(entityID, false);
                                break;
                        }
                        await dashboardFragment.ReloadView();
                    }
                    else if (currentFragment is WorkOrderListFragment)
                    {
                        //refresh list to get the new uploaded images and updated WO status
                        await ((WorkOrderListFragment)currentFragment).RefreshList();
                    }
                    else if (currentFragment is SRListFragment)
                    {
                        //refresh list to get updated status
                        await ((SRListFragment)currentFragment).RefreshList();
                    }
                    else if (currentFragment is CAListFragment)
                    {
                        //refresh list to get updated status
                        await ((CAListFragment)currentFragment).RefreshList();
                    }
                    else if (currentFragment is InspectionListFragment)
                    {
                        //refresh list to get new maintenance tasks
                        await ((InspectionListFragment)currentFragment).RefreshList();
                    }
                    // A detail open on the pushed record loads it again.
                    var detail = SupportFragmentManager.Fragments.LastOrDefault(f => f.IsVisible && (f is WODetailFragment || f is SRDetailFragment));
                    // This check runs after any dashboard or list refresh above, searches every
                    // frame because a detail can sit in the frame of the list that opened it, and
                    // reloads a detail only when both its type and its id match the push.
                    if (detail is WODetailFragment woDetail && entityType == "WO" && woDetail.WOID == entityID)
                        woDetail.RefreshFragment(await workOrderService.GetWorkOrder(entityID, false));
                    else if (detail is SRDetailFragment srDetail && entityType == "SR" && srDetail.SRID == entityID)
                        srDetail.RefreshFragment(await serviceRequestService.GetServiceRequest(entityID, false));
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Bottom navigation events
        /// </summary>
        private void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            try
            {
                // SetNavItem reads the tag that LoadFragment has just set to pick the highlighted
                // item.
                LoadFragment(e.Item.ItemId);
                SetNavItem();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Generate bottom menu title 
        /// </summary>
        private void SetTitle(IMenuItem item)
        {
            // Item ids other than the four module entries keep their current title.
            switch (item.ItemId)
            {
                case Resource.Id.mnuDashboard:
                    item.SetTitle(Resource.String.dashboard);
                    break;
                case Resource.Id.mnuAssets:
                    item.SetTitle(Resource.String.assets);
                    break;
                case Resource.Id.mnuSR:
                    item.SetTitle(Resource.String.service_request);
                    break;
                case Resource.Id.mnuWO:
                    item.SetTitle(Resource.String.work_order);
                    break;
            }
        }

        /// <summary>
        /// Change bottom navigation color
        /// </summary>
        private void ChangeNavColor(IMenuItem selecteditem)
        {
            try
            {
                // Matches by item id rather than by position; the selected item gets its module
                // colour and every other item is grayed.
                for (int i = 0; i < bottomNavigation.Menu.Size(); i++)
                {
                    var item = bottomNavigation.Menu.GetItem(i);

                    //change the color of current position icon
                    if (item.ItemId == selecteditem.ItemId)
                    {
                        ModuleColorNav(selecteditem);
                    }
                    //change the color of remaining icons to gray
                    else
                        GrayNavIcons(item);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Mainatin Modules color in navigation
        /// </summary>
        public void SetNavigationIcons(int position)
        {
            try
            {
                // position is a menu index; one out of range leaves every item gray.
                // ModuleColorNav also sets the text colour for the whole bar, so all labels take
                // the selected module's colour.
                for (int i = 0; i < bottomNavigation.Menu.Size(); i++)
                {
                    var item = bottomNavigation.Menu.GetItem(i);

                    //change the color of current position icon
                    if (i == position)
                    {
                        ModuleColorNav(item);
                    }
                    //change the color of remaining icons to gray
                    else
                        GrayNavIcons(item);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Change Bottom Navigation Icon Gray
        /// </summary>
        private void GrayNavIcons(IMenuItem item)
        {
            try
            {
                // Same glyphs, size and font file as ModuleColorNav, only in gray; ids outside the
                // four modules keep their icon.
                switch (item.ItemId)
                {
                    case Resource.Id.mnuDashboard:
                        item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Dashboard_2, Color.Gray, 9, "dashboardIcon.ttf"));
                        break;
                    case Resource.Id.mnuAssets:
                        item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Assets_2, Color.Gray, 9, "dashboardIcon.ttf"));
                        break;
                    case Resource.Id.mnuSR:
                        item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Service_Request_2, Color.Gray, 9, "dashboardIcon.ttf"));
                        break;
                    case Resource.Id.mnuWO:
                        item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Work_Order_2, Color.Gray, 9, "dashboardIcon.ttf"));
                        break;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Change Bottom Navigation Icon in module color
        /// </summary>
        private void ModuleColorNav(IMenuItem item)
        {
            // Has no catch of its own, so an error here reaches the catch of SetNavigationIcons or
            // ChangeNavColor. Because ItemTextColor is a single colour for every label in the bar,
            // the selected module decides all label colours; selecting work orders, for example,
            // turns every label the workOrder colour.
            switch (item.ItemId)
            {
                case Resource.Id.mnuDashboard:
                    item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Dashboard_2, CustomColor.GetColor(this, Resource.Color.assetLight), 9, "dashboardIcon.ttf"));
                    bottomNavigation.ItemTextColor = ColorStateList.ValueOf(CustomColor.GetColor(this, Resource.Color.assetLight));
                    break;
                case Resource.Id.mnuAssets:
                    item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Assets_2, CustomColor.GetColor(this, Resource.Color.assetBase), 9, "dashboardIcon.ttf"));
                    bottomNavigation.ItemTextColor = ColorStateList.ValueOf(CustomColor.GetColor(this, Resource.Color.assetBase));
                    break;
                case Resource.Id.mnuSR:
                    item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Service_Request_2, CustomColor.GetColor(this, Resource.Color.serviceReq), 9, "dashboardIcon.ttf"));
                    bottomNavigation.ItemTextColor = ColorStateList.ValueOf(CustomColor.GetColor(this, Resource.Color.serviceReq));
                    break;
                case Resource.Id.mnuWO:
                    item.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Work_Order_2, CustomColor.GetColor(this, Resource.Color.workOrder), 9, "dashboardIcon.ttf"));
                    bottomNavigation.ItemTextColor = ColorStateList.ValueOf(CustomColor.GetColor(this, Resource.Color.workOrder));
                    break;
            }
        }

        /// <summary>
        /// Load fragment view in frame layout
        /// </summary>
        private void LoadFragment(int id)
        {
            try
            {
                // Each selection builds a new fragment instance; tag becomes both the fragment's
                // tag and the back-stack entry name that ReplaceView later looks up.
                switch (id)
                {
                    case Resource.Id.mnuDashboard:
                        activefragment = new DashboardFragment();
                        tag = "DashboardFragment";
                        break;
                    case Resource.Id.mnuAssets:
                        activefragment = new AssetTreeFragment();
                        tag = "AssetTreeFragment";
                        break;
                    case Resource.Id.mnuWO:
                        activefragment = new WorkOrderListFragment("");
                        tag = "WorkOrderListFragment";
                        break;
                    case Resource.Id.mnuSR:
                        activefragment = new SRListFragment("");
                        tag = "SRListFragment";
                        break;
                }
                //Replace fragment in frame layout
                if (activefragment == null)
                    return;

                // BeginScreenChange queues removal of fragments in other frames, and the Replace
                // joins the same transaction, so both take effect in one commit.
                BeginScreenChange().AddToBackStack(tag)
                    .Replace(Resource.Id.main_activity_frame, activefragment, tag).Commit();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A transaction that changes the screen: what the screen being left opened in the frames other than
        /// main_activity_frame (lists, details, a map's tools) goes with it; keep, the screen coming back, stays.
        /// </summary>
        public FragmentTransaction BeginScreenChange(Android.Support.V4.App.Fragment keep = null)
        {
            // Fragments with Id 0 were added without a container, as DialogFragment.Show does for
            // the hotspot dialog, and survive the change; those in main_activity_frame are left
            // for the caller's Replace. The returned transaction is not committed: the caller adds
            // its own operations and commits it.
            var transaction = SupportFragmentManager.BeginTransaction();
            foreach (var opened in SupportFragmentManager.Fragments.Where(f => f.Id != 0 && f.Id != Resource.Id.main_activity_frame && f != keep))
                transaction.Remove(opened);
            return transaction;
        }

        /// <summary>
        /// Replace view on coming back from module deatils view
        /// </summary>
        public void ReplaceView()
        {
            try
            {
                // The top entry's name is the tag passed to AddToBackStack when it was pushed, for
                // example WorkOrderListFragment from WODetailNavigation, so the fragment found by
                // that tag is the screen to return to. On an empty back stack the index is -1 and
                // the lookup throws into the catch.
                var current = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1);
                var currentFragment = SupportFragmentManager.FindFragmentByTag(current.Name);
                if (current != null)
                {
                    // Inclusive pops this entry and anything above it. The pop is queued, so the
                    // Replace committed below runs after it.
                    SupportFragmentManager.PopBackStack(current.Id, (int)PopBackStackFlags.Inclusive);
                }
                if (currentFragment != null)
                {
                    if (currentFragment is DashboardFragment)
                    {
                        DashboardFragment dashBoardFrag = (DashboardFragment)currentFragment;
                        if (dashBoardFrag != null)
                        {
                            // The reload is posted with its own catch, since an exception inside
                            // the async lambda would not reach the outer one.
                            RunOnUiThread(async () =>
                            {
                                try
                                {
                                    await dashBoardFrag.ReloadView();
                                }
                                catch (Exception ex)
                                {
                                    string message = QuarevikAMExceptionHelper.Handle(ex);
                                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                                }
                            });
                        }
                    }
                    //previous fragment found, back in its own frame (a detail lives in the frame of the list that opened it)
                    BeginScreenChange(currentFragment).Replace(currentFragment.Id != 0 ? currentFragment.Id : Resource.Id.main_activity_frame, currentFragment).Commit();
                    // The restored fragment was passed as keep so BeginScreenChange leaves it
                    // alone, and it goes back into its own container, or main_activity_frame when
                    // its Id is 0, with no new back-stack entry. tag and the bottom bar then
                    // follow the restored screen.
                    tag = currentFragment.Tag;
                    SetNavItem();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Brings back the screen of the first back-stack entry after a domain switch (see
        /// OnActivityResult). That entry normally comes from the startup LoadFragment call and is
        /// named DashboardFragment. SetModuleView runs first so the bottom items reflect current
        /// permissions.
        /// </summary>
        private void ReplaceDashBoard()
        {
            try
            {
                SetModuleView();
                var current = SupportFragmentManager.GetBackStackEntryAt(0);
                if (current != null)
                {
                    // Flag 0 pops every entry above this one but keeps it; like any pop it is
                    // queued, so the Replace below is committed after it.
                    SupportFragmentManager.PopBackStack(current.Id, 0);
                }
                // The entry's dashboard, which the pop has put back (not the one the pop takes away).
                var currentFragment = SupportFragmentManager.FindFragmentByTag(current.Name);
                if (currentFragment != null)
                {
                    //previous fragment found
                    BeginScreenChange().Replace(Resource.Id.main_activity_frame, currentFragment).Commit();
                    tag = currentFragment.Tag;
                    SetNavItem();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The entry is named WorkOrderListFragment so ReplaceView returns to the work order list,
        /// and the detail's tag WorkOrderDetailFragment matches a case in DisplayMap.
        /// BeginScreenChange is not used, so fragments in other frames stay;
        /// CommitAllowingStateLoss lets the call go through after the state has been saved.
        /// </summary>
        public void WODetailNavigation(int WOID)
        {
            try
            {
                var currentFragment = new WODetailFragment(WOID);
                SupportFragmentManager.BeginTransaction().AddToBackStack("WorkOrderListFragment")
                    .Replace(Resource.Id.main_activity_frame, currentFragment, "WorkOrderDetailFragment").CommitAllowingStateLoss();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Tool bar items click events
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // Logout and hotspot are handled here and return false. LogOutUser is started
                // without being awaited, so this returns before logout finishes.
                switch (item.ItemId)
                {
                    case Resource.Id.mnulogout:
                        //Log out user
                        LogOutUser();
                        break;
                    case Resource.Id.hotSpot:
                        //Show Hospot settings
                        var hotSpotFragment = new HotSpotFragment(isGisEnabled);
                        hotSpotFragment.Show(SupportFragmentManager, hotSpotFragment.Tag);
                        break;
                    default:
                        // A detail opened over another of its kind (a child asset's) answers alone.
                        var top = SupportFragmentManager.Fragments.LastOrDefault(f => f.HasOptionsMenu);
                        // Fragments are taken in the manager's order, so top is the last one added
                        // that offers an options menu; returning true stops any further handling
                        // of the item.
                        if (top == null || SupportFragmentManager.Fragments.Count(f => f.GetType() == top.GetType()) < 2)
                            return base.OnOptionsItemSelected(item);
                        top.OnOptionsItemSelected(item);
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // Reached only after an exception; the item then goes to base handling.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Customize tool bar buttons
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Search, submit, domain switch and add are hidden on this screen; below, alert
                // and logout show only online, and the hotspot item only offline.
                MenuInflater.Inflate(Resource.Menu.mycustommenu, menu);
                //tool bar menu items
                menu.FindItem(Resource.Id.mnusearch).SetVisible(false);
                menu.FindItem(Resource.Id.submitRequest).SetVisible(false);
                menu.FindItem(Resource.Id.switchDomains).SetVisible(false);
                var item = menu.FindItem(Resource.Id.add);
                item.SetVisible(false);

                //Get alert and logout menu items
                alertItem = menu.FindItem(Resource.Id.mnualert);
                logoutItem = menu.FindItem(Resource.Id.mnulogout);
                goOnline = menu.FindItem(Resource.Id.hotSpot);

                alertItem.SetVisible(!Config.IS_OFFLINE);
                logoutItem.SetVisible(!Config.IS_OFFLINE);
                goOnline.SetVisible(Config.IS_OFFLINE);

                //customize alert and logout menu item buttons
                btnAlertView = menu.FindItem(Resource.Id.mnualert).ActionView;
                // Tapping the alert action view opens the notification list the same way tapping a
                // push does.
                btnAlertView.Click += delegate
                {
                    OnNotificationOpened(); //Replace view with notification list view
                };
                ImageView imgAlert = (ImageView)btnAlertView.FindViewById(Resource.Id.imgAlert);
                imgAlert.Background = (Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Alert, Color.Black, 7, "quarevik.ttf");

                logoutItem.SetIcon((Drawable)new FontDrawable(this, QuarevikFont.Quarevik_Switch, Color.Black, 25, "quarevik.ttf"));

                TextView txtNotificationCount = (TextView)btnAlertView.FindViewById(Resource.Id.txtNotificationCount);
                // The badge starts Gone and is shown only once a positive count arrives.
                txtNotificationCount.Visibility = ViewStates.Gone;

                //Get unread notification count
                RunOnUiThread(async () =>
                {
                    // The lambda returns at its await, so this method finishes and the count fills
                    // in later; offline, the badge stays hidden.
                    try
                    {
                        if (!Config.IS_OFFLINE)
                        {
                            // Counts of 1000 or more are cut to their first three digits plus two
                            // dots, so 12345 becomes 123.. and 1500 becomes 150..; an error while
                            // fetching is ignored and leaves the badge hidden.
                            notificationCount = await alertService.GetUnreadCount();
                            //Display in visible in 3 digits
                            if (notificationCount >= 1000)
                                txtNotificationCount.Text = notificationCount.ToString().Substring(0, 3) + "..";
                            else
                                txtNotificationCount.Text = notificationCount.ToString();

                            if (notificationCount > 0)
                                txtNotificationCount.Visibility = ViewStates.Visible;
                            else
                                txtNotificationCount.Visibility = ViewStates.Gone;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // The base result decides whether the menu is shown.
            return base.OnCreateOptionsMenu(menu);
        }

        private async Task LogOutUser()
        {
            try
            {
                Intent intent;
                // Logout needs a connection: the server logout comes first, then the device record
                // is saved with notifications disabled, IsAuthenticated is cleared, and this
                // activity finishes before LoginActivity starts.
                if (QuarevikAMConnectivity.IsConnected())
                {
                    //Logout user
                    await authService.LogOutUser();

                    //Save player id with notifications disabled
                    await SetUserDevice(false);

                    Preferences.Set("IsAuthenticated", false);

                    //Go to login page
                    Finish();
                    intent = new Intent(this, typeof(LoginActivity));
                    StartActivity(intent);
                }
                else
                {
                    //If offline show msg as user would not be able to logout
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    // Offline, the user only gets a notice whose OK button does nothing, and
                    // remains signed in.
                    builder.SetMessage(Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"]);
                    builder.SetTitle(QuarevikAMCaption.Get("Common", "LblOfflineMode"));
                    builder.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), delegate { });
                    AlertDialog dialog = builder.Create();
                    CustomColor.SetRoundedDialog(this, dialog, ShapeType.Rectangle, 30, Resource.Color.colorPrimaryDark, Resource.Color.colorWhite, 0);
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Call back results on activity results
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                //Switch Domain Button Click Callback
                if (requestCode == 950)
                {
                    // Request code 950 is the one SwitchDomain passes; only a successful result
                    // carrying position 0 replaces the dashboard, and any other position changes
                    // nothing here.
                    if (resultCode == Result.Ok && data != null)
                    {
                        int position = data.GetIntExtra("position", -1);
                        if (position == 0)
                        {
                            //Replace Dashboard View
                            ReplaceDashBoard();
                        }
                    }
                }
                else
                {
                    // Other results are forwarded only to the detail and map fragments listed
                    // below. Any other fragment drops them.
                    // The detail or map on top, in whichever frame the screen that opened it gave it.
                    var currentFragment = SupportFragmentManager.Fragments.LastOrDefault(f => f.IsVisible && (f is WODetailFragment || f is SRDetailFragment
                        || f is AssetDetailFragment || f is EsriMapFragment || f is InspectionDetailFragment || f is CADetailFragment));
                    // Every branch makes the same call; the chain and the LastOrDefault filter
                    // only limit which fragment types receive the result, and resultCode is passed
                    // as its int value.
                    if (currentFragment != null && currentFragment is WODetailFragment)
                    {
                        //Reload WO Detail fragment on actvitiy result
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                    else if (currentFragment != null && currentFragment is SRDetailFragment)
                    {
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                    else if (currentFragment != null && currentFragment is AssetDetailFragment)
                    {
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                    else if (currentFragment != null && currentFragment is EsriMapFragment)
                    {
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                    else if (currentFragment != null && currentFragment is InspectionDetailFragment)
                    {
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                    else if (currentFragment != null && currentFragment is CADetailFragment)
                    {
                        currentFragment.OnActivityResult(requestCode, (int)resultCode, data);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reload Activity
        /// </summary>
        public void ReloadActivity()
        {
            try
            {
                // The fab is gray offline and sky-coloured online. API 23 and later use the
                // GetColorStateList overload that takes a theme, passed null here; older versions
                // use the one without it.
                if (Config.IS_OFFLINE)
                {
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        fabHotSpot.BackgroundTintList = Resources.GetColorStateList(Resource.Color.colorGray, null);
                    }
                    else
                    {
                        fabHotSpot.BackgroundTintList = Resources.GetColorStateList(Resource.Color.colorGray);
                    }
                }
                else
                {
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        fabHotSpot.BackgroundTintList = Resources.GetColorStateList(Resource.Color.buttonSkyColor, null);
                    }
                    else
                    {
                        fabHotSpot.BackgroundTintList = Resources.GetColorStateList(Resource.Color.buttonSkyColor);
                    }
                }

                //If multiple user loggedin on same device, switch activity to LoggedInUsers activity 
                if (Preferences.Get("isMaxUser", false))
                {
                    // When isMaxUser is set the dashboard is not loaded at all: this activity
                    // finishes and LoggedInUsersActivity opens instead.
                    Finish();
                    var intent = new Intent(this, typeof(LoggedInUsersActivity));
                    StartActivity(intent);
                }
                else
                    LoadFragment(Resource.Id.mnuDashboard);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Switch Domain
        /// </summary>
        public void SwitchDomain()
        {
            try
            {
                if (!Config.IS_OFFLINE)
                {
                    // Domain switching needs a connection; the result comes back to
                    // OnActivityResult under request code 950.
                    Intent intent = new Intent(this, typeof(DomainSelectActivity));
                    intent.PutExtra("SwitchDomain", true);
                    StartActivityForResult(intent, 950);
                }
                else
                {
                    DialogAlert.Show(this, Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"], QuarevikAMCaption.Get("Common", "TitleError"));
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }


        /// <summary>
        /// Show record not found alert on deleted work
        /// </summary>
        public void RecordNotFound()
        {
            try
            {
                // The dialog cannot be cancelled, so OK is the only way out, and it calls
                // ReplaceView to leave the current screen for the previous one.
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetMessage(QuarevikAMCaption.Get("Common", "MsgRecordNotFound"));
                builder.SetTitle(QuarevikAMCaption.Get("Common", "TitleError"));
                builder.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), (senderAlert, args) =>
                {
                    //Replace view on ok button clicked
                    ReplaceView();
                });
                AlertDialog dialog = builder.Create();
                CustomColor.SetRoundedDialog(this, dialog, ShapeType.Rectangle, 30, Resource.Color.colorPrimaryDark, Resource.Color.colorWhite, 0);
                dialog.SetCancelable(false);
                dialog.Show();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Keeps isActivityVisible in step with the foreground state, which
            // OnNotificationOpened relies on.
            isActivityVisible = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            isActivityVisible = false;
        }

        /// <summary>
        /// Back never pops the fragment back stack here: the first press shows a toast, and a
        /// second within 2000 ms finishes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (doubleBackPressed)
            {
                //if double back pressed close the activity
                Finish();
                return;
            }

            this.doubleBackPressed = true;
            Toast.MakeText(this, "Press again to exit", ToastLength.Short).Show();

            // The Handler uses the looper of the thread that runs OnBackPressed, the UI thread, so
            // the flag is reset there.
            new Handler().PostDelayed(() => doubleBackPressed = false, 2000);
        }

        /// <summary>
        /// Set Nav Item
        /// </summary>
        private void SetNavItem()
        {
            try
            {
                // Nothing changes while the back stack is empty. Tags outside this switch, such as
                // a detail or map tag, leave the bottom bar as it is; the four module tags map to
                // QuarevikAMModules values used as menu positions.
                if (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    switch (tag)
                    {
                        case "DashboardFragment":
                            ResetNavItem((int)QuarevikAMModules.Dashboard);
                            break;
                        case "AssetTreeFragment":
                            ResetNavItem((int)QuarevikAMModules.AssetInventory);
                            break;
                        case "SRListFragment":
                            ResetNavItem((int)QuarevikAMModules.ServiceRequest);
                            break;
                        case "WorkOrderListFragment":
                            ResetNavItem((int)QuarevikAMModules.WorkOrder);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Set Navigation Item
        /// </summary>
        public void ResetNavItem(int position)
        {
            // Makes the first menu group checkable with exclusive selection before checking
            // position, so only that item stays checked; its title and every icon colour are then
            // reset for that position.
            bottomNavigation.Menu.SetGroupCheckable(0, true, true);
            bottomNavigation.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityAuto;
            bottomNavigation.Menu.GetItem(position).SetChecked(true);
            SetTitle(bottomNavigation.Menu.GetItem(position));
            SetNavigationIcons(position);
        }

        /// <summary>
        /// Add Map Fragment in parent page and bottom navigation view remains unchanged
        /// </summary>
        public void DisplayMap(string tag)
        {
            // tag here is the parameter, naming the screen that asks for the map, not the field.
            // The progress dialog is shown and dismissed within this call, around the commit.
            bool isViewAllowed = false;
            ProgressDialog progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                EsriMapFragment eMapFrag = new EsriMapFragment();
                // Each case sets the map's permission name and module and checks that module's
                // view permission. Both SR tags, the asset detail and the other detail tags open
                // the map in detail mode; the work order, inspection and condition assessment
                // lists do not. An unknown tag leaves isViewAllowed false.
                switch (tag)
                {
                    case "SRListFragment":
                    case "SRDetailFragment":
                        eMapFrag.isDetail = true;
                        eMapFrag.viewPermission = "ViewGISMapInSR";
                        eMapFrag.moduleName = "ServiceRequest";
                        isViewAllowed = QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW);
                        break;
                    case "WorkOrderListFragment":
                    case "WorkOrderDetailFragment":
                        if (tag.Equals("WorkOrderDetailFragment"))
                        {
                            eMapFrag.isDetail = true;
                        }
                        eMapFrag.viewPermission = "ViewGISMapInWO";
                        eMapFrag.moduleName = "WorkOrder";
                        isViewAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW);
                        break;
                    case "AssetDetailFragment":
                        eMapFrag.isDetail = true;
                        eMapFrag.viewPermission = "ViewGISMapInAsset";
                        eMapFrag.moduleName = "AssetInventory";
                        isViewAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW);
                        break;
                    case "InspectionListFragment":
                    case "InspectionDetailFragment":
                        if (tag.Equals("InspectionDetailFragment"))
                        {
                            eMapFrag.isDetail = true;
                        }
                        eMapFrag.viewPermission = "ViewGISMapInIns";
                        eMapFrag.moduleName = "Inspection";
                        isViewAllowed = QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW);
                        break;
                    case "CAListFragment":
                    case "CADetailFragment":
                        if (tag.Equals("CADetailFragment"))
                        {
                            eMapFrag.isDetail = true;
                        }
                        eMapFrag.viewPermission = "ViewGISMapInCA";
                        eMapFrag.moduleName = "ConditionAssesment";
                        isViewAllowed = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW);
                        break;
                }
                // Without permission nothing is committed and the progress dialog just closes. The
                // map's back-stack entry is named after the calling screen, so ReplaceView returns
                // to it; fragments in other frames are not removed.
                if (isViewAllowed)
                {
                    //Remove existing fragment 
                    SupportFragmentManager.BeginTransaction().AddToBackStack(tag)
                            .Replace(Resource.Id.main_activity_frame, eMapFrag, "EsriMapFragment").Commit();
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
