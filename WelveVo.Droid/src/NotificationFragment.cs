/*
 * Shows the user's alerts in a paged list with "show all" and "show new" tabs, marks alerts read,
 * and opens the detail screen for the entity an alert refers to. When the view is created,
 * InItViews, SetTabView and SetRecyclerView run on the inflated layout, and OnActivityCreated does
 * the first load through RefreshAlertList. RefreshAlertList rebuilds the shared request through
 * BuildFilters from showAll and the WorkOrder permission, then fetches page 1 and keeps
 * notificationAlertList and alertCount. LoadMoreData uses those to fetch further pages of the same
 * request as the list scrolls. Tapping an item marks it read and routes it by entity type to a
 * detail fragment, while the read-all menu item marks everything read and reloads.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.Content;
using Android.Support.V4.Content;
using System.Threading.Tasks;
using System;
using WelveVo.Services;
using System.Collections.Generic;
using WelveVo.Models;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Helpers;
using WelveVo.Droid.AndroidHelper;
using Android.Support.V4.App;

namespace WelveVo.Droid
{    
    public class NotificationFragment : BaseListFragment
    {
        /// <summary>
        /// Holds the WorkOrder view permission, read once in OnCreateView; BuildFilters uses it to
        /// exclude alerts whose EntityType is "WO" when the user lacks that permission.
        /// </summary>
        private bool isUserAllowed = false;
        TextView emptyView;
        private NotificationAdapter notificationAdapter;
        /// <summary>
        /// True for the "show all" tab and false for "show new"; OnTabChanged sets it and
        /// BuildFilters reads it, so it must change before RefreshAlertList runs.
        /// </summary>
        private bool showAll = true;
        /// <summary>
        /// Page size used for every fetch: RefreshAlertList writes it into the request after
        /// BuildFilters, and OnTabChanged copies it into pageSize.
        /// </summary>
        private int defaultPageSize = 50;
        /// <summary>
        /// BuildFilters copies this into the request, but RefreshAlertList then overwrites
        /// request.PageSize with defaultPageSize. So even while this is still 0 before any tab
        /// change, the first fetch asks for 50 items.
        /// </summary>
        public int pageSize;
        /// <summary>
        /// Server-side total of the alerts that match the current filters, taken from the last
        /// page-1 fetch; LoadMoreData keeps paging while this exceeds the number of loaded items.
        /// </summary>
        public int alertCount;
        /// <summary>
        /// Shared between RefreshAlertList and LoadMoreData: BuildFilters replaces it with a fresh
        /// request on each refresh, and LoadMoreData reuses its filters while advancing Page.
        /// </summary>
        DataSourceRequest request = new DataSourceRequest();
        /// <summary>
        /// The list the adapter shows and the click handler indexes into; each refresh replaces it
        /// and LoadMoreData extends it in place.
        /// </summary>
        public List<NotificationAlertVM> notificationAlertList;
        public AlertService alertService;
        private ProgressBar progressBar;
        private RecyclerView recyclerView;
        IMenuItem mapItem;
        IMenuItem woiteminfo;
        CollapsingToolbarLayout collapsingToolbarLayout;
        AppBarLayout appBarLayout;
        TabLayout tabLayout;
        
        public NotificationFragment()
        {
            // The service comes from a shared instance rather than being created for each
            // fragment.
            alertService = AlertService.Instance;          
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, OnCreateOptionsMenu and OnOptionsItemSelected are not called for this
            // fragment, so the read-all item would not appear.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NotificationFragment, container, false);
            try
            {
                // This is the only assignment to the field, so a permission change reaches
                // BuildFilters only after the view is created again.
                isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW);
                // InItViews must run first because SetTabView and SetRecyclerView dereference the
                // tabLayout and recyclerView fields it assigns. Any failure here is shown in a
                // dialog, and the inflated view is still returned.
                InItViews(view);
                SetTabView();
                SetRecyclerView();              
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;  
           
        }

        /// <summary>
        /// This is an async void lifecycle override, so this try/catch is the only place a load
        /// failure can be reported. The first alert load happens here, once the views exist.
        /// </summary>
        public async override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                await RefreshAlertList();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }


        /// <summary>
        /// Reloads from page 1: it resets the request, replaces the whole list, records the total,
        /// and either binds a new adapter or refreshes the existing one. Errors hide the progress
        /// bar and show a dialog instead of propagating to the caller.
        /// </summary>
        private async Task RefreshAlertList()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
               
                // BuildFilters replaces request, so Page and PageSize must be set after it; set
                // before, they would be lost.
                BuildFilters();
                request.Page = 1;
                request.PageSize = defaultPageSize;
                var alertData = await alertService.GetUserAlerts(request);
                
                if (notificationAlertList == null)
                {
                    notificationAlertList = new List<NotificationAlertVM>();
                }
                // The fetched page replaces the list outright, which drops any pages LoadMoreData
                // appended earlier.
                notificationAlertList = alertData.Data as List<NotificationAlertVM>;
                // Total counts every matching alert, not just this page. For example, a total of
                // 120 with 50 loaded leaves LoadMoreData two more pages to fetch.
                alertCount = alertData.Total;
            
                // The adapter and its click handler are created only on the first load. Later
                // loads hand the new list to the existing adapter, so the handler is never
                // attached twice.
                if (recyclerView.GetAdapter() == null)
                {                    
                    notificationAdapter = new NotificationAdapter(Activity, notificationAlertList);                    
                    recyclerView.SetAdapter(notificationAdapter);
                    // The handler reads the notificationAlertList field at click time, so index e
                    // refers to whatever list the adapter was last given. OnItemselected catches
                    // its own errors, so the row is still marked read locally and the detail view
                    // still opens when the server call fails.
                    notificationAdapter.ItemClick += async (sender, e) =>
                    {
                        var selectedAlert = notificationAlertList[e];
                        await OnItemselected(selectedAlert);
                        notificationAlertList[e].Read = true;
                        notificationAdapter.NotifyItemChanged(e);
                        OpenDetailView(selectedAlert);
                    };
                }
                else
                {                 
                    notificationAdapter.UpdateList(notificationAlertList);                    
                }

                // The empty message follows the server total, not the size of the local list.
                if (alertCount > 0)
                {                   
                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {                    
                    emptyView.Visibility = ViewStates.Visible;
                } 
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sends a one-element ID array to ReadAlerts with false as the first argument;
        /// ReadAllNotifications instead passes true with an empty array.
        /// </summary>
        public async Task OnItemselected(NotificationAlertVM selectedAlert)
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                int[] NotificationAlertIDs = new int[] { selectedAlert.NotificationAlertID };
                await alertService.ReadAlerts(false, NotificationAlertIDs);                
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// An async void wrapper that lets the synchronous OnOptionsItemSelected start the read-all
        /// work. ReadAllNotifications handles its own errors, because none of them can reach the
        /// caller's catch from here.
        /// </summary>
        private async void ReadAll()
        {           
            await ReadAllNotifications();        
        }


        /// <summary>
        /// Calls ReadAlerts with true and no IDs, which is the call made for the read-all menu
        /// item. It then reloads page 1 so the list and the current tab's filter show the new read
        /// state.
        /// </summary>
        private async Task ReadAllNotifications()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                await alertService.ReadAlerts(true, new int[] { });
                // RefreshAlertList catches its own failures, so the catch below mainly reports
                // failures of ReadAlerts.
                await RefreshAlertList();
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                // This dialog overload also receives the full exception text and a retry callback
                // that runs the whole read-all sequence again.
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), ex.ToString(),
                  async () => { await ReadAllNotifications(); });

                
            }
        }

        /// <summary>
        /// Routes an alert to the detail screen for its EntityType code, checking the matching
        /// module's view permission first. A denied permission or an unrecognized code leaves the
        /// user on the list with no message.
        /// </summary>
        private void OpenDetailView(NotificationAlertVM selectedAlert)
        {
            bool isUserAllowed;
            switch (selectedAlert.EntityType)
            {
                case "AI":
                    {
                        // This writes a local isUserAllowed. The shared field read by BuildFilters
                        // keeps the WorkOrder permission set in
                        // OnCreateView.
                        isUserAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW);
                        if (isUserAllowed)
                            AINavigation(selectedAlert);
                        else
                            return;
                        break;
                    }
                case "WO":
                    {
                        isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW);
                        if (isUserAllowed)
                            WODetailNavigation(selectedAlert);
                        else
                            return;
                        break;
                    }
                case "SR":
                    {
                        isUserAllowed = QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW);
                        if (isUserAllowed)
                            SRDetailNavigation(selectedAlert);
                        else
                            return;
                        break;
                    }
                case "IN":
                    {
                        isUserAllowed = QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW);
                        if (isUserAllowed)
                            InspectionDetailNavigation(selectedAlert);
                        else
                            return;
                        break;
                    }
                case "CA":
                    {
                        isUserAllowed = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW);
                        if (isUserAllowed)
                            CADetailNavigation(selectedAlert);
                        else
                            return;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds request from scratch, so Page returns to its default and earlier filters are
        /// dropped. For example, on the "show new" tab a user without WorkOrder permission gets one
        /// "and" group: EntityType != "WO" and Read != "True". On "show all", a user with the
        /// permission gets no custom filter added.
        /// </summary>
        private void BuildFilters()
        {
            request = new DataSourceRequest();
            request.PageSize = pageSize;

            if (!showAll)//Show new            
            {
                List<EntityFilterItem> CustomFilters = new List<EntityFilterItem>();

                if (!isUserAllowed)
                {
                    CustomFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "EntityType" },
                        Operator = OperatorComparer.NotEqual,
                        Value = "WO"
                    });
                }
                
                 // Read is compared with the string "True", so only alerts not marked read pass
                 // this filter.
                 CustomFilters.Add(new EntityFilterItem()
                {
                    Property = new string[] { "Read" },
                    Operator = OperatorComparer.NotEqual,
                    Value = "True"
                });

                // Both items go into a single group joined with "and", so an alert must meet every
                // condition in it.
                request.CustomFilters = new List<EntityFilter>() {
                                        new EntityFilter()
                                            {
                                            CustomFilters = CustomFilters,
                                            Logic = "and"
                                            }
                                    };
            }
            else
            {
                //remove read filter
                if (!isUserAllowed)
                {
                    var CustomFilters = new List<EntityFilterItem>();

                    CustomFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "EntityType" },
                        Operator = OperatorComparer.NotEqual,
                        Value = "WO"
                    });
                                        
                    // This branch appends to the CustomFilters list that the fresh request already
                    // carries, whereas the other branch assigns a new list.
                    request.CustomFilters.Add(new EntityFilter()
                    {
                        CustomFilters = CustomFilters,
                        Logic = "and"
                    });
                }                
            }
        }

        /// <summary>
        /// Looks up the views that later methods depend on and sets up the collapsing toolbar. It
        /// must run before SetTabView, SetRecyclerView and any refresh, all of which use the fields
        /// assigned here.
        /// </summary>
        private void InItViews(View view)
        {
            try
            {
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);

                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressbarHorizontal);
                // Change animations are switched on for this recycler's item animator just below,
                // so the NotifyItemChanged call after a tap animates the row.
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.alert_recycler);

                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);

                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolbarLayout);

                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appBarLayout);
                AppCompatActivity activity = (AppCompatActivity)Activity;
                Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbarNotification);

                // The toolbar's own title is blanked because the collapsing toolbar below shows
                // the "Notifications" title instead.
                toolbar.Title = string.Empty;
                activity = (AppCompatActivity)Activity;
                toolbar.OverflowIcon = ContextCompat.GetDrawable(Activity, Resource.Drawable.icon_ios_more);
                // Makes this fragment's toolbar the activity's action bar, which is where the
                // fragment's options menu and up arrow appear.
                activity.SetSupportActionBar(toolbar);

                if (activity.SupportActionBar != null)
                {
                    activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }


                // The up arrow does something only when the host is MainActivity; in any other
                // activity the tap is ignored.
                toolbar.NavigationClick += (sender, e) =>
                {
                    if (Activity is MainActivity)
                        ((MainActivity)Activity).ReplaceView();
                    else
                        return;
                };

                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = "Notifications";
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedappBar);


                CustomColor.SetToolbarBgColor(Activity, Resource.Color.colorPrimary, toolbar);
            }
            catch (Exception ex)
            {

                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Hides the shared menu's items that this screen does not use and labels the read-all and
        /// actions items from captions. If any FindItem call returns null, the exception skips the
        /// remaining steps and shows the error dialog, but the base call after the try still runs.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                inflater.Inflate(Resource.Menu.menu_notification, menu);
                woiteminfo = menu.FindItem(Resource.Id.wokitemInfo);

                menu.FindItem(Resource.Id.action_sync).SetVisible(false);
                menu.FindItem(Resource.Id.woReview).SetVisible(false);
                menu.FindItem(Resource.Id.action_filters).SetVisible(false);

                menu.FindItem(Resource.Id.menu_notification_readall).SetTitle(QuarevikAMCaption.Get("Common", "BtnNotificationReadAll"));

                menu.FindItem(Resource.Id.wokitemInfo).SetVisible(true);
                menu.FindItem(Resource.Id.wokitemInfo).SetTitle(QuarevikAMCaption.Get("Common", "LblActions"));
                menu.FindItem(Resource.Id.menu_save).SetVisible(false);
                AndroidHelper.FontIcons.SetMenuIcon(Context, woiteminfo, Resource.String.file_info, Resource.Color.colorPrimary, 24);

            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Runs every time the menu is about to be shown, not once like OnCreateOptionsMenu, and
        /// hides the sync, refresh and reset items each time.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.menu_sync).SetVisible(false);
                menu.FindItem(Resource.Id.menu_refresh).SetVisible(false);
                menu.FindItem(Resource.Id.menu_item_reset).SetVisible(false);

            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Only the read-all item is handled here, and the base result is returned for every item,
        /// including that one.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            try
            {
                if (item.ItemId == Resource.Id.menu_notification_readall)
                {
                    // Returns at once while the work continues asynchronously, so this catch never
                    // sees its failures.
                    ReadAll();
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// Adds the two tabs, swaps in custom text views, then hooks TabSelected. OnTabChanged
        /// tells the tabs apart by their Text, which SetText sets; the custom views change only how
        /// the tabs look.
        /// </summary>
        private void SetTabView()
        {
            try
            {
                tabLayout.AddTab(tabLayout.NewTab().SetText(QuarevikAMCaption.Get("Common", "LblShowAll")));
                tabLayout.AddTab(tabLayout.NewTab().SetText(QuarevikAMCaption.Get("Common", "LblShowNew")));

                TextView tabOne = (TextView)LayoutInflater.From(Activity).Inflate(Resource.Layout.tab_icon_custom, null);
                tabOne.Text = QuarevikAMCaption.Get("Common", "LblShowAll");
                tabOne.CompoundDrawablePadding = 10;
                tabLayout.GetTabAt(0).SetCustomView(tabOne);

                TextView tabTwo = (TextView)LayoutInflater.From(Activity).Inflate(Resource.Layout.tab_icon_custom, null);
                tabTwo.Text = QuarevikAMCaption.Get("Common", "LblShowNew");
                tabLayout.GetTabAt(1).SetCustomView(tabTwo);

                // Attached after both tabs are added, so the selection that happens while the tabs
                // are added cannot start a load.
                tabLayout.TabSelected += async (sender, e) =>
                {
                    await OnTabChanged(e); ;
                };

                tabLayout.GetTabAt(0).Select();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// Sets showAll from the selected tab's caption and reloads page 1, and both tabs use
        /// defaultPageSize. A tab whose text matches neither caption keeps the previous showAll but
        /// still triggers a reload.
        /// </summary>
        public async Task OnTabChanged(TabLayout.TabSelectedEventArgs e)
        {
            try
            {
                if (e.Tab.Text.Equals(QuarevikAMCaption.Get("Common", "LblShowAll")))//Show All
                {
                    pageSize = defaultPageSize;
                    showAll = true;
                }
                else if (e.Tab.Text.Equals(QuarevikAMCaption.Get("Common", "LblShowNew")))//New
                {
                    pageSize = defaultPageSize;
                    showAll = false;
                }

                await RefreshAlertList();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets up a vertical linear layout, divider lines and the scroll listener whose
        /// LoadMoreEvent runs LoadMoreData. The listener is built with the same layoutManager
        /// instance that is set on the recycler.
        /// </summary>
        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // Tells RecyclerView that adapter changes do not change the recycler's own
                    // size, so it can skip a full relayout when items update.
                    recyclerView.HasFixedSize = true;
                    var layoutManager = new LinearLayoutManager(Activity);
                    DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.Divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    var recyclerViewOnScrollListener = new RecyclerOnScroll(layoutManager);
                    recyclerViewOnScrollListener.LoadMoreEvent += async (object sender, EventArgs e) => { await LoadMoreData(); };
                    recyclerView.SetLayoutManager(layoutManager);
                    recyclerView.AddOnScrollListener(recyclerViewOnScrollListener);
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fetches the next page with the request and filters from the last refresh and appends it.
        /// For example, with a total of 120 and 50 loaded, it fetches page 2 (100 loaded) and then
        /// page 3 (120 loaded). After that, 120 &gt; 120 is false and no further call is made.
        /// </summary>
        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
               
                if (alertCount > notificationAlertList.Count)
                {                    
                    request.Page += 1;
                    var alertData = await alertService.GetUserAlerts(request);

                    if (notificationAlertList == null)
                    {
                        notificationAlertList = new List<NotificationAlertVM>();
                    }

                    // Pages are appended only when the list already holds items.
                    if (notificationAlertList.Count > 0)
                    {
                        notificationAlertList.AddRange(alertData.Data as List<NotificationAlertVM>);
                        // The adapter is given the same list object that was just extended.
                        notificationAdapter.UpdateList(notificationAlertList);
                    }
                }
                
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Replaces the content frame with the asset detail fragment for the alert's EntityID and
        /// pushes the transaction onto the back stack under "NotificationFragment", so Back returns
        /// to this list. The other navigation methods follow the same pattern.
        /// </summary>
        private void AINavigation(NotificationAlertVM selectedAlert)
        {
            try
            {
                var fragment = new AssetDetailFragment(selectedAlert.EntityID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("NotificationFragment").Replace(Resource.Id.content_frame, fragment, "AssetDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Its fragment tag is "WorkOrderDetailFragment", not the class name, so any lookup by tag
        /// must use this string.
        /// </summary>
        private void WODetailNavigation(NotificationAlertVM selectedAlert)
        {
            try
            {
                var fragment = new WODetailFragment(selectedAlert.EntityID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("NotificationFragment").Replace(Resource.Id.content_frame, fragment, "WorkOrderDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// OpenDetailView calls this only after the ServiceRequest view permission check passes.
        /// </summary>
        public void SRDetailNavigation(NotificationAlertVM selectedAlert)
        {
            try
            {
                Android.Support.V4.App.Fragment fragment = new SRDetailFragment(selectedAlert.EntityID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("NotificationFragment").Replace(Resource.Id.content_frame, fragment, "SRDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }        

        /// <summary>
        /// OpenDetailView calls this only after the Inspection view permission check passes.
        /// </summary>
        public void InspectionDetailNavigation(NotificationAlertVM selectedAlert)
        {
            try
            {
                var fragment = new InspectionDetailFragment(selectedAlert.EntityID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("NotificationFragment").Replace(Resource.Id.content_frame, fragment, "InspectionDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// OpenDetailView calls this only after the ConditionAssesment view permission check
        /// passes.
        /// </summary>
        public void CADetailNavigation(NotificationAlertVM selectedAlert)
        {
            try
            {
                var fragment = new CADetailFragment(selectedAlert.EntityID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("NotificationFragment").Replace(Resource.Id.content_frame, fragment, "CADetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        
    }

}
