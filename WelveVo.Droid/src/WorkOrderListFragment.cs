/*
 * Shows a paged, sortable and searchable list of work orders, and lets the user switch it to a
 * map, add a work order or open one's detail screen. Loading starts in OnActivityCreated. With no
 * search text it calls RefreshList, which fetches page 1 of 35 rows into workOrders and builds or
 * updates the adapter. With search text it submits that text through the search view, whose
 * handler runs SearchWoList and then RefreshList. Scrolling calls LoadMoreData, which appends
 * later pages using page 1's sort, request and user-id restriction, and results from the sort
 * screen (request 201) and the add flow (request 105) return through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Chip;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// State shared by the load paths: workOrders and totalWOCount from the last fetch,
    /// dataSourceRequest with sortBy and sortOrder, and flags that tell a page load which search
    /// and user-id restriction page 1 used. Permission checks on the "WorkOrder" module gate the
    /// add button, search, sort, map and every list fetch.
    /// </summary>
    public class WorkOrderListFragment : BaseListFragment
    {
        #region Private Variables

        private HorizontalScrollView horizontalScrollView;
        /// <summary>
        /// Work order returned by the add flow. WODetailNavigation(-1) reads its WOID, so it is set
        /// in OnActivityResult just before that call.
        /// </summary>
        private WorkOrderVM newWO = null;
        /// <summary>
        /// True while the map replaces the list. The app bar offset handler reads it so that the
        /// search view stays gone in map mode.
        /// </summary>
        private bool gisMode = false;
        private FrameLayout frameLayout;
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        private ChipGroup chipGroup;
        private TextView emptyView;
        /// <summary>
        /// Last response from the service. Each page load overwrites it, so only workOrders holds
        /// the rows gathered across pages.
        /// </summary>
        private DataSourceResult woListMaster;
        /// <summary>
        /// Set before a refresh to restrict the next fetch by user. RefreshWOList consumes it and
        /// resets it to false after a successful fetch.
        /// </summary>
        public bool isUserIdRequired = false;
        /// <summary>
        /// Copy of isUserIdRequired as used for page 1. LoadMoreData passes it so that later pages
        /// carry the same restriction as the first.
        /// </summary>
        private bool isListUserIdRestricted = false;
        /// <summary>
        /// True once a submitted search is active. SearchWoList only takes the query while this is
        /// set, and LoadMoreData uses it offline to resend the search box text.
        /// </summary>
        public bool isSearchFilterApplied = false;
        private WorkOrderListAdapter workOrderListAdapter;
        /// <summary>
        /// LoadMoreData fetches further pages only while this is false.
        /// </summary>
        private bool isMap = false;
        private List<WorkOrderListVM> workOrders;
        /// <summary>
        /// Total matching work orders reported by the server, not the page size. LoadMoreData stops
        /// once workOrders holds this many rows.
        /// </summary>
        private int totalWOCount;
        /// <summary>
        /// Captured in OnPrepareOptionsMenu and changed by the map toggle. They are null until the
        /// menu has been prepared.
        /// </summary>
        private IMenuItem mapItem, filterItem, sortItem, woinfoitem;
        private ProgressBar progressBar;
        private RecyclerView recyclerView;
        private LinearLayoutManager mLayoutManager;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        Android.Support.V7.Widget.SearchView searchView;
        public FloatingActionButton fab_add_wo;
        /// <summary>
        /// Cached from the search permission in OnCreateView. It decides whether the filter menu
        /// item comes back when leaving map mode.
        /// </summary>
        private bool isUserAllowedSearch = false;
        private AppCompatActivity activity;
        private GisFragment gisFragment;
        /// <summary>
        /// Search text for the next refresh only. SearchWoList clears it after that refresh.
        /// </summary>
        public string searchFilter = string.Empty;
        #endregion

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its search.
        /// </summary>
        public WorkOrderListFragment() : this("")
        {
        }
        /// <summary>
        /// Stores the search text to run once the view exists. It sets the default order to newest
        /// work order date first, and sortOptions holds the labels of the available sort fields.
        /// </summary>
        public WorkOrderListFragment(string _searchString = "")
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;

            searchFilter = _searchString;
            sortOptions = new[] { "Number", "Date", "Start Date", "End Date", "Priority", "Days Active" };
            sortBy = "WODate";
            sortOrder = "desc";
        }

        /// <summary>
        /// Turning on HasOptionsMenu makes the host call OnPrepareOptionsMenu and
        /// OnOptionsItemSelected for this fragment.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Inflates the shared list layout, binds its views and makes the layout's toolbar the
        /// activity's support action bar. It then sets up the add button and the search view
        /// according to permissions. Any failure is shown in an error dialog, and the inflated view
        /// is still returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.common_list_layout, container, false);
            try
            {
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.framelayout);
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.chiplayout);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.srollView);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appbar);
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView_common_list);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                var toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                activity = (AppCompatActivity)Activity;
                activity.SetSupportActionBar(toolbar);
                fab_add_wo = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_btn);
                // The add button is shown only to users with the add permission.
                fab_add_wo.Visibility = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                FontIcons.SetFabImageDrawable(Activity, fab_add_wo, Resource.String.workordericon, Resource.Color.font_icon, 20);
                fab_add_wo.Click += Fab_Add_Wo_Click;
                searchView = view.FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.search_view);
                isUserAllowedSearch = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_SEARCH);
                // Without search permission the toolbar shows a plain title and the search view is
                // hidden. No submit handler is attached in that case.
                if (!isUserAllowedSearch)
                {
                    collapsingToolbarLayout.TitleEnabled = false;
                    toolbar.Title = QuarevikAMCaption.Get("Common", "LblWorkOrder");
                    searchView.Visibility = ViewStates.Gone;
                }
                else
                {
                    collapsingToolbarLayout.TitleEnabled = true;
                    collapsingToolbarLayout.Title = QuarevikAMCaption.Get("Common", "LblWorkOrder");
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.TextAppearance_CollapsingToolbar_Title_Start);
                    // The search view is activated and expanded, then loses focus, so the field
                    // shows at start without holding input focus.
                    searchView.DispatchSetActivated(true);
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();

                    // Spaces are removed before searching, so "WO 12" is sent as "WO12". An empty
                    // query is ignored, and the permission is checked again at each submit.
                    searchView.QueryTextSubmit += async (s, e) =>
                    {
                        if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_SEARCH) &&
                                e.Query != "")
                        {
                            await UpdateSearchView(e.Query.Replace(" ", string.Empty), inflater);
                        }
                    };
                    // Attaches the app bar offset handler that hides the search view while the
                    // toolbar is scrolled away.
                    SetCollapsingToolbarTitle();
                }
                // Filter chips start hidden. ShowFilters reveals them when a fetch reports applied
                // filters.
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                var mesage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, mesage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Gets the next number from the service and builds an unsaved work order with WOID 0,
        /// status "New", priority "Medium", dated now. It opens the add screen with that work order
        /// as JSON under request code 105, whose result OnActivityResult handles.
        /// </summary>
        public async Task OnAddNewWorkOrder()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                var autoNumber = await workOrderService.GetNextNumber();
                var workOrder = new WorkOrderVM
                {
                    WOID = 0,
                    WONumber = autoNumber.NextID,
                    WOStatus = "New",
                    WODate = DateTime.Now,
                    WOPriority = "Medium"
                };
                progressBar.Visibility = ViewStates.Gone;
                var Intent = new Intent(Activity, typeof(WorkOrderAddActivity));
                Intent.PutExtra("workOrder", JsonConvert.SerializeObject(workOrder));
                StartActivityForResult(Intent, 105);
            }
            catch (Exception ex)
            {

                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Online, opens the create dialog with this fragment as its target for request 105.
        /// Offline, it builds the same new work order as OnAddNewWorkOrder and starts the add
        /// activity directly.
        /// </summary>
        private async void Fab_Add_Wo_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Config.IS_OFFLINE)
                {
                    WorkOrderCreateFragment dialog = new WorkOrderCreateFragment();
                    // With this fragment as the target, the dialog's result can reach
                    // OnActivityResult under code 105.
                    dialog.SetTargetFragment(this, 105);
                    dialog.fromHotSpotAddNew = false;
                    dialog.Show(Activity.SupportFragmentManager, dialog.Tag);                    
                }
                else
                {
                    var autoNumber = await workOrderService.GetNextNumber();
                    var workOrder = new WorkOrderVM
                    {
                        WOID = 0,
                        WONumber = autoNumber.NextID,
                        WOStatus = "New",
                        WODate = DateTime.Now,
                        WOPriority = "Medium"
                    };
                    var Intent = new Intent(Activity, typeof(WorkOrderAddActivity));
                    Intent.PutExtra("workOrder", JsonConvert.SerializeObject(workOrder));
                    StartActivityForResult(Intent, 105);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets isSearchFilterApplied before calling SearchWoList, because SearchWoList only takes
        /// the query when that flag is set.
        /// </summary>
        private async Task UpdateSearchView(string searchText, LayoutInflater inflater)
        {
            try
            {
                isSearchFilterApplied = true;
                await SearchWoList(searchText);
                // Focus is cleared after the results load so the search field no longer holds
                // input focus.
                searchView.ClearFocus();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Runs after OnCreateView, so fab_add_wo and searchView are already bound here.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // A pending add request clicks the add button once, if adding is allowed. The flag
                // is then cleared so the add flow does not start again.
                if (fromHotSpotAddNew)
                {
                    if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD))
                    {
                        fab_add_wo.PerformClick();
                    }
                    fromHotSpotAddNew = false;
                }
                // With no stored search, the first load is a plain refresh, gated by the view
                // permission.
                if (string.IsNullOrEmpty(searchFilter))
                {
                    if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW))
                    {
                         await RefreshList();
                    }
                }
                else
                {
                    // Submitting the stored text fires QueryTextSubmit, so the first load runs
                    // through the search path instead of a plain refresh.
                    searchView.SetQuery(searchFilter, true);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Handles the sort item and the map toggle and returns false for both. Every other item,
        /// and any item after an error, goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_sort:
                        // The sort screen receives the current sort so it can show it. Its result
                        // returns under request code 201.
                        var intent = new Intent(Activity, typeof(FilterActivity));
                        intent.PutExtra("module", "WorkOrder");
                        intent.PutExtra("sortBy", sortBy);
                        intent.PutExtra("sortOrder", sortOrder);
                        StartActivityForResult(intent, 201);
                        return false;

                    case Resource.Id.action_map:
                        // The map is toggled only when rows are loaded and both the module's map
                        // view and the map settings are available.
                        if (workOrders.Count > 0)
                        {
                            gisFragment = new GisFragment("WorkOrder");
                            if (IsMapViewEnabled("WorkOrder") && gisFragment.CheckIfEsriSettingsAvailable())
                            {
                                // List visibility is the mode switch. A visible list means switch
                                // to the map; otherwise switch back to the list.
                                if (recyclerView.Visibility == ViewStates.Visible)
                                {
                                    fab_add_wo.Visibility = ViewStates.Gone;
                                    chipGroup.Visibility = ViewStates.Invisible;
                                    horizontalScrollView.Visibility = ViewStates.Invisible;
                                    frameLayout.Visibility = ViewStates.Visible;
                                    // gisMode is set before the list is hidden, so the app bar
                                    // handler keeps the search view gone from now on.
                                    gisMode = true;
                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.mapicon, Resource.Color.colorWhite, 24);
                                    recyclerView.Visibility = ViewStates.Gone;
                                    filterItem.SetVisible(false);
                                    DisplayMap();
                                }
                                else
                                {
                                    // When returning to the list offline, the add button stays
                                    // hidden. Online, it follows the add permission as in
                                    // OnCreateView.
                                    if (Config.IS_OFFLINE)
                                    {
                                        fab_add_wo.Visibility = ViewStates.Gone;
                                    }
                                    else
                                    {
                                        fab_add_wo.Visibility = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                                    }
                                    chipGroup.Visibility = ViewStates.Visible;
                                    horizontalScrollView.Visibility = ViewStates.Visible;
                                    gisMode = false;
                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.listicon, Resource.Color.colorWhite, 24);
                                    // The map fragment is only hidden here. The next switch to map
                                    // replaces it with a newly created GisFragment.
                                    frameLayout.Visibility = ViewStates.Invisible;
                                    recyclerView.Visibility = ViewStates.Visible;
                                    // The filter item returns only for users with search
                                    // permission, matching OnPrepareOptionsMenu.
                                    if (isUserAllowedSearch)
                                    {
                                        filterItem.SetVisible(true);
                                    }
                                }
                            }
                        }
                        return false;
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Gives the map fragment the rows loaded so far, so unfetched pages are not on the map. It
        /// places the fragment in the frame under the tag "WOGisFragment". The loader is dismissed
        /// on both the success path and the error path.
        /// </summary>
        private void DisplayMap()
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW))
                {
                    Android.Support.V4.App.FragmentTransaction ft = FragmentManager.BeginTransaction();
                    gisFragment.workOrders = workOrders;
                    ft.Replace(frameLayout.Id, gisFragment, "WOGisFragment");
                    ft.Commit();
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

        }
        /// <summary>
        /// Hides menu actions this list does not use and captures filterItem and mapItem for the
        /// map toggle. The map item is hidden offline and otherwise follows the view permission.
        /// Each time the menu is prepared, both icons are reset to their list-mode icons.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            menu.FindItem(Resource.Id.action_collapse_all).SetVisible(false);
            menu.FindItem(Resource.Id.action_expand_all).SetVisible(false);
            menu.FindItem(Resource.Id.action_back).SetVisible(false);
            menu.FindItem(Resource.Id.action_edit).SetVisible(false);
            filterItem = menu.FindItem(Resource.Id.action_sort);
            filterItem.SetVisible(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_SEARCH));
            mapItem = menu.FindItem(Resource.Id.action_map);
            if (Config.IS_OFFLINE)
            {
                mapItem.SetVisible(false);
            }
            else
            {
                mapItem.SetVisible(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW));
            }
            FontIcons.SetMenuIcon(Context, filterItem, Resource.String.filtericon, Resource.Color.colorWhite, 24);
            FontIcons.SetMenuIcon(Context, mapItem, Resource.String.listicon, Resource.Color.colorWhite, 24);
            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Handles three results. A confirmed sort reapplies the current filters, a confirmed add
        /// opens the new work order's detail, and a cancelled result that carries data only stores
        /// the returned sort.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                if (requestCode == 201 && resultCode == (int)Android.App.Result.Ok)
                {
                    sortBy = data.GetStringExtra("sortBy");
                    sortOrder = data.GetStringExtra("sortOrder");
                    // The new sort is applied by running the global filter set,
                    // QuarevikAMFilter.filters, through OnApplyTreeFilter.
                    await OnApplyTreeFilter(QuarevikAMFilter.filters);
                }
                else if (requestCode == 105 && resultCode == (int)Android.App.Result.Ok)
                {
                    // The result is read under the key "workorder" in lower case, while the add
                    // screen was sent "workOrder". Nothing happens when data is null or that extra
                    // is empty.
                    if (data != null && !string.IsNullOrEmpty(data.GetStringExtra("workorder")))
                    {
                        newWO = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workorder"));
                        // -1 tells WODetailNavigation to open newWO instead of a row from the
                        // list.
                        WODetailNavigation(-1);
                    }
                }
                else if (resultCode == 0 && data != null)
                {
                    sortBy = data.GetStringExtra("sortBy");
                    sortOrder = data.GetStringExtra("sortOrder");
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Returns without fetching when the fragment has no view, because RefreshWOList works on
        /// the bound views. It also returns when the user lacks view permission.
        /// </summary>
        public override async Task RefreshList()
        {
            try
            {
                if (View == null || !QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW)) return;
                await RefreshWOList();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// WO List REfresh Code called from Refreshlist()
        /// </summary>
        private async Task RefreshWOList()
        {
            progressBar.Visibility = ViewStates.Visible;
            try
            {
                // Old chips are removed before every fetch. They come back only if the response
                // reports applied filters.
                chipGroup.RemoveAllViews();
                // Every refresh restarts at page 1 with 35 rows. LoadMoreData increments the page
                // from here.
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;
                // isUserIdRequired is passed here and reset to false after a successful fetch, so
                // a later refresh does not inherit it; LoadMoreData keeps it for the next pages.
                woListMaster = await workOrderService.FetchPagedWorkOrders(dataSourceRequest, sortBy, sortOrder, searchFilter, isUserIdRequired);

                if (workOrders == null)
                {
                    workOrders = new List<WorkOrderListVM>();
                }
                workOrders = woListMaster.Data as List<WorkOrderListVM>;
                // For example, a total of 80 at 35 per page gives pages of 35, 35 and 10.
                // LoadMoreData therefore requests page 2 and then page 3.
                totalWOCount = woListMaster.Total;
                // When no filters are reported, the chip group stays empty.
                if (woListMaster.AppliedFilter.Any())
                {
                    ShowFilters(woListMaster.AppliedFilter);
                }
                if (totalWOCount > 0)
                {
                    // The adapter is built only on the first fetch. Later refreshes replace its
                    // rows, so the scroll listener and click handlers are not attached twice.
                    if (recyclerView.GetAdapter() == null)
                    {
                        SetWorkOrderList();
                    }
                    else
                    {
                        workOrderListAdapter.UpdateList(workOrders);
                    }
                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (recyclerView.GetAdapter() == null)
                    {
                        SetWorkOrderList();
                    }
                    else
                    {
                        workOrderListAdapter.UpdateList(woListMaster.Data as List<WorkOrderListVM>);
                    }
                    // A total of zero still binds the adapter with the empty result and shows the
                    // empty view in place of rows.
                    emptyView.Visibility = ViewStates.Visible;
                }
                // Records the restriction used for this page 1 before clearing the request flag,
                // so later page loads repeat it.
                isListUserIdRestricted = isUserIdRequired;
                isUserIdRequired = false;
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// With a non-empty query and search applied, the query goes into searchFilter and the
        /// paged request is replaced by a fresh one, which drops earlier filters and paging.
        /// Otherwise any search entry is removed from the request's custom filters, so the refresh
        /// shows the unsearched list. In both cases the refresh goes through RefreshList and its
        /// permission check.
        /// </summary>
        private async Task SearchWoList(string searchQuery)
        {
            try
            {
                isSearchOnServer = false;
                if (isSearchFilterApplied && searchQuery != string.Empty)
                {
                    isSearchFilterApplied = true;
                    searchFilter = searchQuery;
                    dataSourceRequest = new DataSourceRequest();
                }
                else
                {
                    // This local searchFilter is the request's filter entry, not the field of the
                    // same name.
                    var searchFilter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
                    if (searchFilter != null)
                        dataSourceRequest.CustomFilters.Remove(searchFilter);
                }
                await RefreshList();
                // The query is passed to the server only during this refresh. Clearing it
                // afterwards means a later plain refresh is not narrowed by it again; offline,
                // a page load takes it from the search box.
                searchFilter = string.Empty;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Empties the search box without submitting it, then removes and hides the chips and marks
        /// no search as applied. It does not reload the list.
        /// </summary>
        public void RemoveSearchItem(string searchText)
        {
            try
            {
                searchView.SetQuery("", false);
                searchView.ClearFocus();
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;
                isSearchFilterApplied = false;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Adds one chip per filter group with the group name, then one chip per value with the
        /// value as its first string and "group-key-value" as its second. For example, group
        /// "Status" with entry 1 to "Open" gives chips built from "Status" and from "Open" with
        /// "Status-1-Open". Errors while building chips are ignored, so the list still shows.
        /// </summary>
        private void ShowFilters(Dictionary<string, Dictionary<string, string>> selectedFilters)
        {
            try
            {
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Visible;
                horizontalScrollView.Visibility = ViewStates.Visible;
                foreach (var filter in selectedFilters)
                {
                    chipGroup.AddView(AddFilter(Activity, filter.Key, filter.Key, this));

                    foreach (var item in filter.Value)
                    {
                        chipGroup.AddView(AddFilter(Activity, item.Value, filter.Key + "-" + item.Key + "-" + item.Value, this));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called by the scroll listener. It fetches the next page only while fewer rows are loaded
        /// than the server total; for example, 35 loaded of 80 requests page 2. New rows are
        /// appended to workOrders and pushed to the adapter.
        /// </summary>
        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                if (!isMap && totalWOCount > workOrders.Count)
                {
                    // The page number continues from the value RefreshWOList reset to 1. The page
                    // size stays at 35, so page boundaries match the first fetch.
                    dataSourceRequest.Page += 1;
                    dataSourceRequest.PageSize = 35;
                    // Online, the search is already a filter in dataSourceRequest; offline it is
                    // passed again from the search box. The user-id flag is the one used for page 1.
                    woListMaster = await workOrderService.FetchPagedWorkOrders(dataSourceRequest, sortBy, sortOrder, Config.IS_OFFLINE && isSearchFilterApplied ? searchView.Query.Replace(" ", string.Empty) : "", isListUserIdRestricted);
                    List<WorkOrderListVM> data = woListMaster.Data as List<WorkOrderListVM>;
                    workOrders.AddRange(data);
                    // The adapter receives the whole accumulated list, not just the new page.
                    if (workOrders.Count > 0)
                    {
                        workOrderListAdapter.UpdateList(workOrders);
                    }
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Builds the layout manager, divider, adapter, scroll listener and row handlers in one
        /// pass. It is reached only while the list has no adapter, so each handler is attached
        /// once.
        /// </summary>
        private void SetWorkOrderList()
        {
            recyclerView.HasFixedSize = true;
            mLayoutManager = new LinearLayoutManager(Activity);
            recyclerView.SetLayoutManager(mLayoutManager);
            DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, (int)Orientation.Vertical);
            dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider));
            recyclerView.AddItemDecoration(dividerItemDecoration);
            bool isMap = IsMapViewEnabled("WorkOrder");
            // The adapter starts from a ToList copy of workOrders. Later changes reach it only
            // through UpdateList.
            workOrderListAdapter = new WorkOrderListAdapter(Activity, workOrders.ToList(), isMap);
            recyclerView.SetAdapter(workOrderListAdapter);
            var onScrollListener = new RecyclerOnScroll(mLayoutManager);
            // The scroll listener raises LoadMoreEvent, which drives paging through LoadMoreData.
            onScrollListener.LoadMoreEvent += async (object sender, EventArgs e) => { await LoadMoreData(); };
            recyclerView.AddOnScrollListener(onScrollListener);

            // Opening a row's detail uses the row position to look up its WOID in workOrders.
            workOrderListAdapter.woClick += (object sender, int e) => { WODetailNavigation(e); };
            // Tapping a row toggles its WOID in the adapter's viewIds and redraws only that row.
            // Two taps on the same row add the id and then remove it again.
            workOrderListAdapter.ItemClick += (object sender, int e) =>
            {
                if (workOrderListAdapter.viewIds.Contains(workOrders[e].WOID))
                {
                    workOrderListAdapter.viewIds.Remove(workOrders[e].WOID);
                }
                else
                {
                    workOrderListAdapter.viewIds.Add(workOrders[e].WOID);
                }
                workOrderListAdapter.NotifyItemChanged(e);
            };
            workOrderListAdapter.mapClick += (object sender, int e) =>
            {
                OpenWOOnMap(e);
            };
        }

        /// <summary>
        /// Works only when the host is MainActivity. It maps the row to a full work order model,
        /// stores it on the activity and asks the activity to show its map, naming this fragment as
        /// the source.
        /// </summary>
        private void OpenWOOnMap(int position)
        {
            try
            {
                if (Activity is MainActivity)
                {
                    MainActivity mainActivity = (MainActivity)Activity;
                    mainActivity.woVM = WorkOrderMapper.Map_WorkOrderListVM_WorkOrderVM(workOrders[position]);
                    mainActivity.DisplayMap("WorkOrderListFragment");
                }                
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Position -1 opens newWO; any other position opens that row of workOrders. The detail
        /// replaces the main content frame and is added to the back stack, so Back returns to this
        /// list.
        /// </summary>
        private void WODetailNavigation(int position)
        {
            try
            {
                Android.Support.V4.App.Fragment fragment;
                if (position == -1)
                {
                    fragment = new WODetailFragment(newWO.WOID);
                }
                else
                {
                    fragment = new WODetailFragment(workOrders[position].WOID);
                }
                Activity.SupportFragmentManager.BeginTransaction()
                    .AddToBackStack("WorkOrderListFragment")
                    .Replace(Resource.Id.content_frame, fragment, "WorkOrderDetailFragment")
                    .Commit();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Subscribes once to app bar offset changes. In list mode the search view shows only at
        /// offset 0, when the toolbar is fully expanded, and is invisible once scrolled. In map
        /// mode it stays gone at every offset. scrollRange is captured from the first event after
        /// subscription.
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            try
            {
                int scrollRange = -1;
                appBarLayout.OffsetChanged += (object sender, AppBarLayout.OffsetChangedEventArgs args) =>
                {
                    if (gisMode == false)
                    {
                        if (scrollRange == -1)
                            scrollRange = appBarLayout.TotalScrollRange;
                        int currentOffset = Math.Abs(args.VerticalOffset);
                        int totalScrollRange = appBarLayout.TotalScrollRange;
                        if (Math.Abs(args.VerticalOffset) == 0)
                        {
                            searchView.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            searchView.Visibility = ViewStates.Invisible;
                        }
                    }
                    else
                    {
                        if (scrollRange == -1)
                            scrollRange = appBarLayout.TotalScrollRange;
                        int currentOffset = Math.Abs(args.VerticalOffset);
                        int totalScrollRange = appBarLayout.TotalScrollRange;
                        if (Math.Abs(args.VerticalOffset) == 0)
                        {
                            searchView.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            searchView.Visibility = ViewStates.Gone;
                        }
                    }
                };

            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
