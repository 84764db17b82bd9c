/*
 * Shows service requests as a paged, sortable, filterable list, with a search box, filter chips, a
 * list/map toggle and an add button. OnActivityCreated either loads the list or submits a preset
 * search. RefreshList and RefreshSRList fetch page 1 through srService using the shared
 * dataSourceRequest, sortBy, sortOrder and searchFilter, and LoadMoreData appends later pages as
 * the user scrolls. The adapter, the map view and the detail navigation all index the same srList.
 * Child activities for adding and filtering are started through StartActivity, which keeps a
 * one-shot callback that OnActivityResult hands to OnActivityResultAsync. isUserIdRequired is
 * consumed and reset by each page-1 refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Chip;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Mappers;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;
namespace WelveVo.Droid
{
    public class SRListFragment : BaseListFragment
    {
        #region Global Declaration
        /// <summary>
        /// Search text passed to the page-1 fetch. It is set by the constructor and by
        /// SearchSrList, cleared right after a search refresh, and cleared by the reset path.
        /// </summary>
        public String searchFilter = string.Empty;
        HorizontalScrollView horizontalScrollView;
        bool isUserAllowedSearch = false;
        ServiceRequestVM newSR;
        ServiceRequestService srService = ServiceRequestService.Instance;
        LookupService lookupService = LookupService.Instance;
        /// <summary>
        /// Only one callback is held, so a second StartActivity call before a result arrives
        /// replaces the first callback.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        ChipGroup chipGroup;
        ProgressBar progressBar;
        /// <summary>
        /// Set to true once SetSrList has attached an adapter.
        /// </summary>
        public Boolean wasAdapterSet = false;
        bool isMap = false;
        SRListAdapter srListAdapter;
        /// <summary>
        /// Rows currently loaded. Positions raised by adapter events (show more, item click, map
        /// click) are indexes into this list.
        /// </summary>
        List<ServiceRequestListVM> srList;
        /// <summary>
        /// Total row count reported by the server for the current query. LoadMoreData compares it
        /// with srList.Count to decide whether another page exists.
        /// </summary>
        int totalSRCount = 0;
        /// <summary>
        /// User-id flag that was used for the last page-1 fetch, kept so later pages are fetched
        /// under the same restriction.
        /// </summary>
        bool isListUserIdRestricted = false;
        RecyclerView recyclerView;
        CollapsingToolbarLayout collapsingToolbarLayout;
        AppBarLayout appBarLayout;
        Android.Support.V7.Widget.SearchView searchView;
        /// <summary>
        /// One-shot flag for the next page-1 fetch. RefreshSRList resets it to false whether the
        /// fetch succeeds or fails.
        /// </summary>
        public Boolean isUserIdRequired = false;
        /// <summary>
        /// Must be true before SearchSrList runs for the typed text to become a filter.
        /// </summary>
        public bool isSearchFilterApplied;
        TextView emptyView;
        FrameLayout frameLayout;
        IMenuItem mapItem;
        IMenuItem filterItem;
        FloatingActionButton fab_add_sr;
        AppCompatActivity activity;
        GisFragment gisFragment;
        #endregion
        // default constructor   
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its search.
        /// </summary>
        public SRListFragment() : this("")
        {
        }
        /// <summary>
        /// Starts with sortBy "SRDate" and sortOrder "desc". sortBy, sortOrder and sortOptions are
        /// not declared here, so they belong to BaseListFragment. The search string is stored for
        /// OnActivityCreated to submit.
        /// </summary>
        public SRListFragment(string _searchString = "")
        {
            //The sortOptions Array must only contain the names of the fields as in the view-model/model
            sortBy = "SRDate";
            sortOrder = "desc";
            sortOptions = new string[]
            {
                "Number",
                "Date",
                "Start Date" ,
                "End Date",
                "Priority",
                "Days Active"
            };
            this.searchFilter = _searchString;
        }
        /// <summary>
        /// Stores the callback and then starts the activity, so the callback is in place before any
        /// result can arrive.
        /// </summary>
        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            this.StartActivityForResult(intent, requestCode);
        }
        // all your work is being done in your callback now
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results that arrive while no callback is stored are passed only to the base class.
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                // Cleared after one use, so a later result cannot reach a handler meant for an
                // earlier request.
                _resultCallback = null;
            }
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, Android would not call OnPrepareOptionsMenu or OnOptionsItemSelected
            // for this fragment.
            HasOptionsMenu = true;
        }
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            try
            {
                // The flag is reset even when the user may not add, so the automatic add runs at
                // most once. PerformClick runs the same async handler as a tap.
                if (fromHotSpotAddNew == true)
                {
                    if (QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_ADD))
                    {
                        fab_add_sr.PerformClick();
                    }
                    fromHotSpotAddNew = false;
                }
                // With no preset search, the list loads directly. Otherwise SetQuery with submit
                // set to true raises QueryTextSubmit, and the handler attached in OnCreateView
                // runs the search instead.
                if (string.IsNullOrEmpty(searchFilter))
                {
                    if (QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW))
                    {
                        await RefreshList();
                    }
                }
                else
                {
                    searchView.SetQuery(searchFilter, true);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }//activity_create

        /// <summary>
        /// Does nothing once the view is gone or when the user lacks view permission. Errors are
        /// shown in a dialog rather than thrown to the caller.
        /// </summary>
        public override async Task RefreshList()
        {
            try
            {
                if (View != null)
                {
                    if (QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW))
                    {
                        await RefreshSRList();
                    }
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }//This method call method which returns a list of LSR as a list.
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_servicerequest_list, container, false);
            try
            {
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.chipGroup);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.horizontalScrollview);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appbar);
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.geometryEditFragment);
                Android.Support.V7.Widget.Toolbar toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.user_list_toolbar);
                toolBar.Title = string.Empty;
                // The host must be an AppCompatActivity, because the toolbar becomes its support
                // action bar.
                activity = (AppCompatActivity)Activity;
                activity.SetSupportActionBar(toolBar);

                fab_add_sr = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_sr);
                if (QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_ADD))
                {
                    fab_add_sr.Visibility = ViewStates.Visible;
                }
                else
                {
                    fab_add_sr.Visibility = ViewStates.Gone;
                }
                FontIcons.SetFabImageDrawable(Activity, fab_add_sr, Resource.Mipmap.Icon_Add, Resource.Color.fab_white_icon_color, 20);

                // The handler is attached on every OnCreateView. Each call inflates a new view, so
                // each new button gets exactly one handler.
                fab_add_sr.Click += Fab_Add_Sr_Click;
                searchView = view.FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.searchView);
                isUserAllowedSearch = QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_SEARCH);

                if (isUserAllowedSearch)
                {
                    collapsingToolbarLayout.TitleEnabled = true;
                    collapsingToolbarLayout.Title = "Service Requests";
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedToolbar);
                    SetCollapsingToolbarTitle();
                    searchView.DispatchSetActivated(true);
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();
                    // Empty submissions are ignored. Spaces are removed before searching, so "SR
                    // 12" is searched as "SR12".
                    searchView.QueryTextSubmit += async (s, e) =>
                    {
                        if (e.NewText != "")
                        {
                            await UpdateSearchView(e.NewText.Replace(" ", string.Empty), inflater);
                        }
                    };
                }
                else
                {
                    // Without search permission, the toolbar shows a plain caption and the search
                    // box is removed from the layout.
                    collapsingToolbarLayout.TitleEnabled = false;
                    toolBar.Title = QuarevikAMCaption.Get("WorkOrder", "TitleServiceRequests");
                    searchView.Visibility = ViewStates.Gone;
                }
                // set the layout manager
                this.SetRecyclerView();
                // The chip strip stays hidden until RefreshSRList or ShowFilters finds applied
                // filters.
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }//onCreateView.
        /// <summary>
        /// Gets the next request number from the service, sends a ServiceRequestVM carrying it as
        /// JSON, and starts the add screen with request code 470. OnActivityResultAsync recognises
        /// that code when the screen returns.
        /// </summary>
        private async void Fab_Add_Sr_Click(object sender, EventArgs e)
        {
            try
            {
                var nextIdResult = await srService.GetNextNumber();

                ServiceRequestVM serviceRequest = new ServiceRequestVM
                {
                    SRNumber = nextIdResult.NextID
                };

                Intent addSrIntent = new Intent(Activity, typeof(ServiceRequestAddActivity));
                addSrIntent.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequest));
                StartActivity(addSrIntent, OnActivityResultAsync, 470);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Clears the search box and removes every chip. It does not refresh the list or change
        /// dataSourceRequest.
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
        /// Sets isSearchFilterApplied first, because SearchSrList builds the search filter only
        /// when the flag is true.
        /// </summary>
        private async Task UpdateSearchView(string searchText, LayoutInflater inflater)
        {
            try
            {
                isSearchFilterApplied = true;
                await SearchSrList(searchText);
                searchView.ClearFocus();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Registers an app-bar listener that shows the search box only when the bar is fully
        /// expanded (vertical offset 0). Invisible keeps the box's space in the layout while the
        /// bar collapses.
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            try
            {
                int scrollRange = -1;
                appBarLayout.OffsetChanged += (sender, args) =>
                {
                    if (scrollRange == -1)
                        scrollRange = appBarLayout.TotalScrollRange;
                    var ovAbs = Math.Abs(args.VerticalOffset);
                    if (Math.Abs(args.VerticalOffset) == 0)
                    {
                        searchView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        searchView.Visibility = ViewStates.Invisible;
                    }
                };
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Loads the next page of 35 rows while the server reports more rows than are held. For
        /// example, with a total of 80, it loads page 2 at 35 rows and page 3 at 70 rows. Page 3
        /// returns 10 rows, and at 80 no more pages are requested.
        /// </summary>
        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                if (isMap == false && totalSRCount > srList.Count)
                {
                    dataSourceRequest.Page += 1;
                    dataSourceRequest.PageSize = 35;
                    // The next page is fetched with an empty search string and with the user-id
                    // flag used for page 1, so it relies on the filters already held in
                    // dataSourceRequest rather than on searchFilter.
                    var result = await srService.FetchPagedServiceRequests(dataSourceRequest, sortBy, sortOrder, "", isListUserIdRestricted);
                    if (srList == null)
                    {
                        srList = new List<ServiceRequestListVM>();
                    }
                    List<ServiceRequestListVM> moreSRList = result.Data as List<ServiceRequestListVM>;
                    // Rows are appended and the adapter is updated only when the page has rows.
                    // The progress bar is hidden in both cases.
                    if (moreSRList.Count > 0)
                    {
                        srList.AddRange(moreSRList);
                        srListAdapter.UpdateList(srList);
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
        /// Reloads from page 1 with the current sort, search text and user-id flag, replacing
        /// srList rather than appending to it.
        /// </summary>
        private async Task RefreshSRList()
        {
            progressBar.Visibility = ViewStates.Visible;

            try
            {
                // Old chips are removed before the fetch. When the result has no applied filters,
                // no new chips are added, but the strip's visibility is left as it was.
                chipGroup.RemoveAllViews();
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;
                var result = await srService.FetchPagedServiceRequests(dataSourceRequest,
                                                                             sortBy,
                                                                             sortOrder,
                                                                             searchFilter,
                                                                             isUserIdRequired);
                if (srList == null)
                {
                    srList = new List<ServiceRequestListVM>();
                }
                // The fetched page replaces the list outright, so the empty list created just
                // above is discarded.
                srList = result.Data as List<ServiceRequestListVM>;
                totalSRCount = result.Total;
                if (result.AppliedFilter.Any())
                {
                    ShowFilters(result.AppliedFilter);
                }

                // The adapter is created on the first load and updated on later loads. The empty
                // view is shown only when the server total is 0.
                if (totalSRCount > 0)
                {
                    if (recyclerView.GetAdapter() == null)
                    {
                        SetSrList();
                    }
                    else
                    {
                        srListAdapter.UpdateList(srList);
                    }
                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {

                    if (recyclerView.GetAdapter() == null)
                    {
                        SetSrList();
                    }
                    else
                    {
                        srListAdapter.UpdateList(result.Data as List<ServiceRequestListVM>);
                    }
                    emptyView.Visibility = ViewStates.Visible;
                }

                // Keeps the flag for LoadMoreData, then consumes it so the next refresh is
                // unrestricted unless the flag is set again.
                isListUserIdRestricted = isUserIdRequired;
                isUserIdRequired = false;
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                // A failed fetch also consumes the flag, but it leaves isListUserIdRestricted as
                // it was.
                isUserIdRequired = false;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        /// <summary>
        /// Adds one chip per filter group, using the group name as both label and key. Each value
        /// then gets a chip labelled with the value and keyed "group-key-value"; for group
        /// "Status", key "2" and value "Open", the key is "Status-2-Open". Any error is swallowed,
        /// which can leave a partial chip row.
        /// </summary>
        private void ShowFilters(Dictionary<string, Dictionary<string, string>> selectedFilters)
        {
            try
            {
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Visible;
                horizontalScrollView.Visibility = ViewStates.Visible;
                foreach (var item in selectedFilters)
                {
                    chipGroup.AddView(BaseListFragment.AddFilter(Activity, item.Key, item.Key, this));
                    foreach (var filterData in item.Value)
                    {
                        chipGroup.AddView(BaseListFragment.AddFilter(Activity, filterData.Value, item.Key + "-" + filterData.Key + "-" + filterData.Value, this));
                    }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Returns search and sort to the constructor defaults (SRDate, desc) before the base class
        /// resets the filters.
        /// </summary>
        private async Task OnResetClick()
        {
            try
            {
                isSearchFilterApplied = false;
                isSearchOnServer = false;
                searchFilter = string.Empty;
                isSearchOnServer = false;
                sortOrder = "desc";
                sortBy = "SRDate";
                await OnResetFilter(true);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }//for reset menu
        /// <summary>
        /// Builds the adapter over a copy of srList, so later changes reach it only through
        /// UpdateList. Handlers are attached here once, because RefreshSRList calls this only while
        /// the RecyclerView has no adapter.
        /// </summary>
        private void SetSrList()
        {
            try
            {
                bool isMapViewEnable = IsMapViewEnabled("ServiceRequest");
                this.wasAdapterSet = true;
                srListAdapter = new SRListAdapter(Activity, srList.ToList(), isMapViewEnable);
                recyclerView.SetAdapter(srListAdapter);
                srListAdapter.ShowMoreClick += (sender, e) =>
                {
                    try
                    {
                        // Expanded rows are tracked by SRID in the adapter's viewIds. A click adds
                        // the id or removes it, and only that row is redrawn.
                        if (srListAdapter.viewIds.Contains(srList[e].SRID))
                        {
                            srListAdapter.viewIds.Remove(srList[e].SRID);
                        }
                        else
                        {
                            srListAdapter.viewIds.Add(srList[e].SRID);
                        }
                        srListAdapter.NotifyItemChanged(e);
                    }
                    catch (Exception ex)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                srListAdapter.ItemClick += (sender, e) => SRDetailNavigation(e);
                srListAdapter.MapClicked += (sender, e) =>
                {
                    OpenSROnMap(e);
                };
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Works only when hosted by MainActivity. It copies the chosen row, mapped to a full
        /// ServiceRequestVM, onto the activity and asks it to show its map, passing this fragment's
        /// name.
        /// </summary>
        private void OpenSROnMap(int position)
        {
            try
            {
                if (Activity is MainActivity)
                {
                    MainActivity mainActivity = (MainActivity)this.Activity;
                    mainActivity.srVM = ServiceRequestMappers.Map_ServiceRequestLisVM_ServiceRequestVM(srList[position]);
                    mainActivity.DisplayMap("SRListFragment");
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Filter opens FilterActivity with request code 0, so its result is handled by the non-470
        /// branches of OnActivityResultAsync. Map toggles between list and map, judged by whether
        /// the RecyclerView is visible. Both items return false; any other item goes to the base
        /// class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_filter:

                        Intent filterIntent = new Intent(Activity, typeof(FilterActivity));
                        filterIntent.PutExtra("module", "ServiceRequest");
                        filterIntent.PutExtra("sortBy", sortBy);
                        filterIntent.PutExtra("sortOrder", sortOrder);
                        StartActivity(filterIntent, OnActivityResultAsync, 0);
                        return false;
                    case Resource.Id.action_map:

                        gisFragment = new GisFragment("ServiceRequest");
                        // The map opens only when map view is enabled for the module and the new
                        // GisFragment finds its settings.
                        bool isMapViewEnable = IsMapViewEnabled("ServiceRequest") && this.gisFragment.CheckIfEsriSettingsAvailable();
                        if (isMapViewEnable)
                        {
                            if (recyclerView.Visibility == ViewStates.Visible)
                            {
                                chipGroup.Visibility = ViewStates.Gone;
                                horizontalScrollView.Visibility = ViewStates.Gone;
                                FontIcons.SetMenuIcon(Context, mapItem, Resource.Mipmap.Icon_List, Resource.Color.common_action_bar_icon_color, 24);
                                fab_add_sr.Visibility = ViewStates.Gone;
                                frameLayout.Visibility = ViewStates.Visible;
                                // The chained assignment hides both the list and the search box.
                                this.recyclerView.Visibility = this.searchView.Visibility = ViewStates.Gone;
                                filterItem.SetVisible(false);
                                this.DisplayMapView();
                            }
                            else
                            {
                                chipGroup.Visibility = ViewStates.Visible;
                                horizontalScrollView.Visibility = ViewStates.Visible;
                                FontIcons.SetMenuIcon(Context, mapItem, Resource.Mipmap.Icon_Map, Resource.Color.common_action_bar_icon_color, 24);
                                // Offline, the add button stays hidden even for users allowed to
                                // add.
                                if (Config.IS_OFFLINE)
                                {
                                    fab_add_sr.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    fab_add_sr.Visibility = QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                                }
                                frameLayout.Visibility = ViewStates.Gone;
                                this.recyclerView.Visibility = this.searchView.Visibility = ViewStates.Visible;
                                filterItem.SetVisible(true);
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
        /// Code 470 with Ok and a JSON extra holds the request just created; it is stored in newSR
        /// and opened through the -1 position. Any other Ok result comes from the filter screen: it
        /// takes the returned sort and applies the shared QuarevikAMFilter.filters. Canceled keeps
        /// the returned sort without reloading.
        /// </summary>
        private async void OnActivityResultAsync(int requestCode, int resultCode, Intent data)
        {
            try
            {
                if (requestCode == 470 && resultCode == (int)Result.Ok)
                {
                    if (data != null && !string.IsNullOrEmpty(data.GetStringExtra("servicerequest")))
                    {
                        newSR = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("servicerequest"));
                        SRDetailNavigation(-1);

                    }
                }
                else if (resultCode == (int)Result.Ok)
                {
                    if (data != null)
                    {
                        sortBy = data.GetStringExtra("sortBy");
                        sortOrder = data.GetStringExtra("sortOrder");
                        //when we check or uncheck a filter on the filter menu,
                        //we will get both the filter groups and their corresponding  value. 

                        //These filters will be applied in the refresh method.

                        await OnApplyTreeFilter(Helpers.QuarevikAMFilter.filters);

                    }
                }
                else if (resultCode == (int)Result.Canceled)
                {
                    if (data != null)
                    {
                        sortBy = data.GetStringExtra("sortBy");
                        sortOrder = data.GetStringExtra("sortOrder");
                    }
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Hides the shared menu's unrelated items. The map item is hidden offline and otherwise
        /// needs view permission, and the filter item needs search permission. Both items are kept
        /// in fields for OnOptionsItemSelected to toggle later.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {

                menu.FindItem(Resource.Id.action_add_new_user).SetVisible(false);
                menu.FindItem(Resource.Id.action_Reset).SetVisible(false);
                menu.FindItem(Resource.Id.action_share_map).SetVisible(false);
                menu.FindItem(Resource.Id.action_unresolved).SetVisible(false);
                menu.FindItem(Resource.Id.action_unassigned_assets).SetVisible(false);
                mapItem = menu.FindItem(Resource.Id.action_map);
                if (Config.IS_OFFLINE)
                {
                    this.mapItem.SetVisible(false);
                }
                else
                {
                    this.mapItem.SetVisible(QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW));
                }
                filterItem = menu.FindItem(Resource.Id.action_filter);
                filterItem.SetVisible(QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_SEARCH));
                FontIcons.SetMenuIcon(Context, filterItem, Resource.Mipmap.Icon_Filter, Resource.Color.common_action_bar_icon_color, 24);
                // The map icon is reset here, so a re-prepared menu shows the map icon even while
                // the map is displayed.
                FontIcons.SetMenuIcon(Context, mapItem, Resource.Mipmap.Icon_Map, Resource.Color.common_action_bar_icon_color, 24);
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }//method is used for setting up the toolbar item
        //settings up toolbar item
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }//OnCreateOptionsMenu
        /// <summary>
        /// Sets a vertical linear layout with a divider. It attaches a scroll listener built on the
        /// same layout manager, whose LoadMoreEvent calls LoadMoreData.
        /// </summary>
        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    recyclerView.HasFixedSize = true;
                    LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);
                    DividerItemDecoration itemDecor = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    itemDecor.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divideritemdecoration));
                    recyclerView.AddItemDecoration(itemDecor);
                    AndroidHelper.RecyclerOnScroll recyclerOnScroll = new AndroidHelper.RecyclerOnScroll(layoutManager);
                    recyclerOnScroll.LoadMoreEvent += async (sender, e) =>
                    {
                        await LoadMoreData();
                    };
                    recyclerView.SetLayoutManager(layoutManager);
                    recyclerView.AddOnScrollListener(recyclerOnScroll);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }//get the recyclerview
        /// <summary>
        /// Gives the map fragment the rows loaded so far, not the server total, and places it in
        /// frameLayout under the tag "SRGisFragment". Commit only schedules the transaction, so the
        /// loader is dismissed before the map fragment is attached.
        /// </summary>
        private void DisplayMapView()
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                Android.Support.V4.App.FragmentTransaction transaction = this.FragmentManager.BeginTransaction();
                gisFragment.serviceRequests = this.srList;
                transaction.Replace(this.frameLayout.Id, this.gisFragment, "SRGisFragment");
                transaction.Commit();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Position -1 opens newSR, the request just created. Any other value indexes srList. The
        /// list is added to the back stack as "SRListFragment", so Back returns to it.
        /// </summary>
        public void SRDetailNavigation(int position)
        {
            try
            {
                //Initialize new activity instance using the StackFragment 
                //activcity name.
                Android.Support.V4.App.Fragment activity;
                if (position == -1)
                {
                    activity = new SRDetailFragment(newSR.SRID);
                }
                else
                {
                    activity = new SRDetailFragment(srList[position].SRID);
                }
                this.Activity.SupportFragmentManager.BeginTransaction()
                                                    .AddToBackStack("SRListFragment")
                                                    .Replace(Resource.Id.fragment_container, activity, "SRDetailFragment")
                                                    .Commit();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Clears the previous search filter and, for non-empty text, replaces dataSourceRequest
        /// with a new one holding a single filter: SRNumber contains the text. For example, "12"
        /// matches every number containing 12. Earlier filters and paging are discarded with the
        /// old request.
        /// </summary>
        private async Task SearchSrList(string searchQuery)
        {
            try
            {

                this.RemoveSearchFilter();
                isSearchOnServer = false;
                if (isSearchFilterApplied && searchQuery != string.Empty)
                {
                    isSearchFilterApplied = true;
                    searchFilter = searchQuery;
                    dataSourceRequest = new Models.Common.DataSourceRequest();
                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        dataSourceRequest.CustomFilters.Add(
                              new EntityFilter
                              {
                                  IsSearchFilter = true,
                                  Logic = "and",
                                  CustomFilters = new List<Helpers.Paging.EntityFilterItem>()
                                  {
                                    new Helpers.Paging.EntityFilterItem
                                    {
                                        Property =new string[]{"SRNumber"},
                                        Operator = Helpers.Paging.OperatorComparer.Contains,
                                        Value = searchFilter,
                                        FilterType = "Search",
                                        FilterName =searchFilter
                                    }
                                  }
                              });
                    }
                }
                await RefreshList();
                // Cleared after the refresh, so later refreshes and pages rely only on the filter
                // held in dataSourceRequest.
                searchFilter = String.Empty;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
