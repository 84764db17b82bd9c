/*
 * Shows a paged, searchable list of inspections in a RecyclerView, with a map mode that hides the
 * list and shows a GIS fragment in a frame instead. OnCreateView wires up the toolbar, search
 * field, add button and scroll listener. OnActivityCreated then either loads the first page or
 * replays a pending search through the search field. Every fetch uses the inherited data-source
 * request with the current sort, page size and search string: the first fetch builds the adapter,
 * later fetches update it, and scrolling appends more pages. Child activities for adding and
 * filtering are started through StartActivity, whose one-shot callback either opens the new
 * inspection's detail page or stores the sort order and re-applies filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Chip;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.OneSignal.Abstractions;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Services;
using Newtonsoft.Json;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;
using SearchView = Android.Support.V7.Widget.SearchView;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// List screen for inspections, built on BaseListFragment, which holds the search string, sort
    /// fields and data-source request that the fetches below read and change.
    /// </summary>
    public class InspectionListFragment : BaseListFragment
    {
        /// <summary>
        /// Read only by LoadMoreData, where true stops further pages from loading.
        /// </summary>
        private bool isMap;
        /// <summary>
        /// Total count the server reports for the current query, not the number of rows loaded so
        /// far. LoadMoreData compares it with inspectionList.Count to decide whether pages remain,
        /// and zero switches to the empty view.
        /// </summary>
        private int totalInspectionCount;
        /// <summary>
        /// Callback for the one pending child activity. StartActivity sets it and OnActivityResult
        /// clears it after one call, so a later result cannot run it again.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        /// <summary>
        /// Captured in OnPrepareOptionsMenu; the map toggle in OnOptionsItemSelected swaps its icon
        /// between map and list, so it is null until the menu has been prepared.
        /// </summary>
        private IMenuItem mapItem;
        /// <summary>
        /// Captured with mapItem; hidden while the map is shown and restored on return to the list
        /// only if the user may search.
        /// </summary>
        private IMenuItem filterItem;
        /// <summary>
        /// Set from the search permission in OnCreateView. When false, OnActivityCreated discards
        /// the constructor's search string and the search field stays hidden.
        /// </summary>
        private bool isUserAllowedSearch;
        /// <summary>
        /// Inspection returned by the add activity; InspectionDetailNavigation(-1) opens its detail
        /// page by ID.
        /// </summary>
        private InspectionVM newInspection;
        private InspectionListAdapter inspectionListAdapter;
        private ChipGroup chipGroup;
        /// <summary>
        /// Rows currently loaded, in adapter order. Positions raised by adapter events index
        /// straight into this list, so it must match what the adapter shows.
        /// </summary>
        private List<InspectionListVM> inspectionList = new List<InspectionListVM>();
        private HorizontalScrollView horizontalScrollView;
        private ProgressBar progressBar;
        private TextView emptyView;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private SearchView searchView;
        private RecyclerView recyclerView;
        private FrameLayout frameLayout;
        private AppCompatActivity activity;
        private FloatingActionButton fab_add_inspection;

        private LookupService lookupService;
        private InspectionService inspectionService;
        /// <summary>
        /// Created anew each time the map menu item is chosen, then filled with the loaded rows by
        /// DisplayMap.
        /// </summary>
        private GisFragment gisFragment;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its search.
        /// </summary>
        public InspectionListFragment() : this("")
        {
        }
        /// <summary>
        /// Stores the optional search string as searchFilter until OnActivityCreated replays it.
        /// The default sort puts the newest inspection date first.
        /// </summary>
        public InspectionListFragment(string _searchString = "")
        {
            inspectionService = InspectionService.Instance;
            lookupService = LookupService.Instance;
            searchFilter = _searchString;
            sortBy = "InspectionDate";
            sortOrder = "desc";
        }

        /// <summary>
        /// Remembers the callback before starting the activity, so OnActivityResult can route the
        /// result back to the caller that asked for it.
        /// </summary>
        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// Runs and then forgets the stored callback. A result that arrives with no pending
        /// callback is passed only to the base class.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            _resultCallback?.Invoke(requestCode, resultCode, data);
            _resultCallback = null;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Makes Android call this fragment's options-menu methods, which set up the map and
            // filter items.
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Runs after OnCreateView, so isUserAllowedSearch and the widgets are already set. Because
        /// it is async void, errors are reported only through the dialog below.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            try
            {
                // A user without search permission never gets the initial search, even if one was
                // passed to the constructor.
                if (!isUserAllowedSearch)
                {
                    searchFilter = string.Empty;
                }
                if (string.IsNullOrEmpty(searchFilter))
                {
                    await RefreshList();
                }
                else
                {
                    // Submitting the query raises QueryTextSubmit, whose handler runs the search
                    // and the refresh, so RefreshList is not called directly on this path.
                    searchView.SetQuery(searchFilter, true);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Loads only when the user may view inspections and the view exists. Before OnCreateView,
        /// or after the view is destroyed, the widgets the refresh touches would not exist.
        /// </summary>
        public override async Task RefreshList()
        {
            try
            {
                if (QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW))
                {
                    if (View != null)
                    {
                        await RefreshInspectionList();
                    }
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.fragment_inspection_list, container, false);

            try
            {
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.filters_chip_group_layout);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.horizontalScrollView);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar_inspection_layout);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.app_bar_inspection_layout);
                // Change animations are switched on in the next step, so rows updated with
                // NotifyItemChanged, such as a show-more toggle, animate in place.
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.inspection_list);
                (recyclerView.GetItemAnimator() as SimpleItemAnimator).SupportsChangeAnimations = true;
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.frame_inspection_gis);

                //set the title for toolbar
                var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar_inspection);
                toolbar.Title = string.Empty;

                // The host must be an AppCompatActivity. Installing this toolbar as the action bar
                // makes it show the options menu this fragment prepares.
                activity = (AppCompatActivity)Activity;
                activity.SetSupportActionBar(toolbar);

                fab_add_inspection = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_inspection);
                // The add button appears only with add permission; otherwise it is removed from
                // the layout.
                fab_add_inspection.Visibility = WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                FontIcons.SetFabImageDrawable(Activity, fab_add_inspection, Resource.String.awesome_plus, Resource.Color.md_white_1000);
                fab_add_inspection.Click += Fab_Add_Inspection_Click;

                searchView = view.FindViewById<SearchView>(Resource.Id.search_inspection_list);

                // With search permission the title sits in the collapsing toolbar above the search
                // field; without it the title goes on the plain toolbar and the search field is
                // removed from the layout.
                isUserAllowedSearch = WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_SEARCH);
                // if user doesn't have permission to search then don't show search field. 
                if (isUserAllowedSearch)
                {
                    collapsingToolbarLayout.TitleEnabled = true;
                    collapsingToolbarLayout.Title = QuarevikAMCaption.Get("Inspection", "TitleInspection");
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Color.material_on_surface_emphasis_high_type);
                    // Hooks the app-bar offset so the search field shows only while the bar is
                    // fully expanded.
                    SetCollapsingToolbarTitle();

                    searchView.DispatchSetActivated(true);
                    // Keeps the search field expanded as a text box instead of an icon, then drops
                    // focus so the keyboard does not open on entry.
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();

                    // Empty submissions are ignored. Spaces are removed before searching, so "AB
                    // 12" is sent as "AB12".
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
                    collapsingToolbarLayout.TitleEnabled = false;
                    toolbar.Title = QuarevikAMCaption.Get("Inspection", "TitleInspection");
                    searchView.Visibility = ViewStates.Gone;
                }

                // The layout manager and scroll listener are attached before any fetch, so the
                // first page can be shown and paging starts working at once.
                SetRecyclerView();
                // Filter chips stay hidden until a fetch reports applied filters.
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        /// <summary>
        /// Sets the search flag before searching, because SearchInspectionList only takes the new
        /// query while that flag is set. Focus is dropped afterwards to close the keyboard.
        /// </summary>
        private async Task UpdateSearchView(string searchText, LayoutInflater inflater)
        {
            try
            {
                isSearchFilterApplied = true;
                await SearchInspectionList(searchText);
                searchView.ClearFocus();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// With the flag set and a non-empty query, the data-source request is replaced with a
        /// fresh one, which drops earlier custom filters and paging. Otherwise only the search
        /// custom filter is removed from the existing request. Either way the list is then
        /// refreshed.
        /// </summary>
        private async Task SearchInspectionList(string searchQuery)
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
                    EntityFilter entityFilter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
                    if (entityFilter != null)
                    {
                        dataSourceRequest.CustomFilters.Remove(entityFilter);
                    }
                }

                await RefreshList();
                // Cleared after the refresh, so later refreshes and scroll loads no longer apply
                // this query unless it is set again.
                searchFilter = string.Empty;
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to add new inspection activity
        /// </summary>
        private async void Fab_Add_Inspection_Click(object sender, EventArgs e)
        {
            try
            {
                // Awaited before the form opens, so if this call fails the error dialog shows and
                // the add activity is not started.
                await inspectionService.GetNextNumber();
                Intent newInspection = new Intent(Activity, typeof(InspectionAddEditActivity));
                // An empty inspection is sent as JSON under "inspection"; OnActivityResultAsync
                // reads the saved one back under the same key.
                newInspection.PutExtra("inspection", JsonConvert.SerializeObject(new InspectionVM()));
                // Request code 470 is how OnActivityResultAsync tells the add flow apart from the
                // filter flow, which uses 0.
                StartActivity(newInspection, OnActivityResultAsync, 470);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to remove all the search filters after click on close
        /// </summary>
        public void RemoveSearchItem(string searchText)
        {
            try
            {
                searchView.SetQuery("", false);
                searchView.ClearFocus();

                //Remove all search chips
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;

                isSearchFilterApplied = false;
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to set recycler view
        /// </summary>
        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // Rows do not change the RecyclerView's own size, so adapter updates need not
                    // re-measure the whole view.
                    recyclerView.HasFixedSize = true;
                    LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);

                    var itemDecorator = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    itemDecorator.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
                    recyclerView.AddItemDecoration(itemDecorator);

                    // The listener watches this layout manager's position and raises
                    // LoadMoreEvent, whose handler awaits LoadMoreData to append the next page.
                    AndroidHelper.RecyclerOnScroll scrollListener = new AndroidHelper.RecyclerOnScroll(layoutManager);
                    scrollListener.LoadMoreEvent += async (sender, e) => await LoadMoreData();

                    recyclerView.SetLayoutManager(layoutManager);
                    recyclerView.AddOnScrollListener(scrollListener);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to refresh the inspection list
        /// </summary>
        private async Task RefreshInspectionList()
        {
            // The spinner shows while fetching and is hidden on both success and failure.
            progressBar.Visibility = ViewStates.Visible;
            try
            {
                chipGroup.RemoveAllViews();
                // Every refresh restarts at page 1 with 35 rows per page; LoadMoreData then counts
                // pages up from here.
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;

                // Uses the current search string, which SearchInspectionList sets just before
                // calling and clears just after.
                var inspectionListResult = await inspectionService.FetchPagedInspections(dataSourceRequest, sortBy, sortOrder, searchFilter);

                if (inspectionList == null)
                {
                    inspectionList = new List<InspectionListVM>();
                }

                // The fetched page replaces the loaded rows instead of being appended, so a
                // refresh drops any pages loaded by scrolling.
                inspectionList = inspectionListResult.Data as List<InspectionListVM>;
                totalInspectionCount = inspectionListResult.Total;

                // Chips were cleared above, so when the server reports no applied filters none
                // remain.
                if (inspectionListResult.AppliedFilter.Any())
                {
                    ShowFilters(inspectionListResult.AppliedFilter);
                }

                // The first fetch builds the adapter and its event handlers; later fetches pass it
                // a ToList copy of the rows.
                if (recyclerView.GetAdapter() == null)
                {
                    SetInspectionList();
                }
                else
                {
                    if (totalInspectionCount > 0)
                    {
                        inspectionListAdapter.UpdateList(inspectionList.ToList<InspectionListVM>());
                    }
                    else
                    {
                        emptyView.Visibility = ViewStates.Visible;
                    }
                }

                emptyView.Visibility = ViewStates.Gone;
                // The final visibility depends only on the server total: zero hides the list and
                // shows the empty view.
                if (totalInspectionCount > 0)
                {
                    recyclerView.Visibility = ViewStates.Visible;
                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {
                    recyclerView.Visibility = ViewStates.Gone;
                    emptyView.Visibility = ViewStates.Visible;
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to set inspection list
        /// </summary>
        private void SetInspectionList()
        {
            try
            {
                // The map setting is read once here and given to the adapter when it is built.
                bool isMapViewEnabled = IsMapViewEnabled("Inspection");
                inspectionListAdapter = new InspectionListAdapter(Activity, inspectionList.ToList<InspectionListVM>(), isMapViewEnabled);
                recyclerView.SetAdapter(inspectionListAdapter);

                // The handler gets the row position. It toggles that row's inspection ID in the
                // adapter's viewIds set, then redraws only that row, so each row opens and closes
                // on its own.
                inspectionListAdapter.ShowMoreClick += (sender, e) =>
                {
                    try
                    {
                        if (inspectionListAdapter.viewIds.Contains(inspectionList[e].InspectionID))
                            inspectionListAdapter.viewIds.Remove(inspectionList[e].InspectionID);
                        else
                            inspectionListAdapter.viewIds.Add(inspectionList[e].InspectionID);

                        inspectionListAdapter.NotifyItemChanged(e);
                    }
                    catch (Exception ex)
                    {
                        string error = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Both handlers get a row position that indexes into inspectionList.
                inspectionListAdapter.ItemClick += (sender, e) => InspectionDetailNavigation(e);

                inspectionListAdapter.mapClick += (sender, e) => OpenInspectionOnMap(e);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to open inspection in gis layer
        /// </summary>
        private void OpenInspectionOnMap(int position)
        {
            try
            {
                // Works only when the host is MainActivity: the row is mapped to an InspectionVM
                // on the activity, which is then asked to show its map with this fragment's name
                // as the source.
                if (Activity is MainActivity)
                {
                    MainActivity mainActivity = (MainActivity)Activity;
                    mainActivity.inspectionVM = InspectionMapper.Map_InspectionListVM_InspectionVM(inspectionList[position]);
                    mainActivity.DisplayMap("InspectionListFragment");
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Function to do the navigation of detail page of inspection
        /// </summary>
        public void InspectionDetailNavigation(int position)
        {
            try
            {
                Fragment detailFragment;

                // Position -1 marks the inspection just saved by the add activity, held in
                // newInspection; any other value is a row in the list.
                if (position == -1)
                {
                    detailFragment = new InspectionDetailFragment(newInspection.InspectionID);
                }
                else
                {
                    detailFragment = new InspectionDetailFragment(inspectionList[position].InspectionID);
                }

                // Replaces the container's content with the detail page and adds the change to the
                // back stack, so Back returns to this list.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("InspectionListFragment").Replace(Resource.Id.fragment_book_container, detailFragment, "InspectionDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }


        /// <summary>
        /// Set the collapsible appbar title behavior
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            // Captured by the handler below and set once from the app bar's total scroll range on
            // the first offset change.
            int scrollRange = -1;

            try
            {
                //set offset changed call back
                appBarLayout.OffsetChanged += (sender, args) =>
                {
                    //Initialize the size of the scroll
                    if (scrollRange == -1)
                    {
                        scrollRange = appBarLayout.TotalScrollRange;
                    }

                    // Offset 0 means the app bar is fully expanded. Any collapse makes the search
                    // field Invisible, which hides it but keeps its space in the layout.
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
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Load more data
        /// </summary>
        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                // Loads only in list mode and while rows remain. With a total of 80, the first
                // refresh loads 35, page 2 brings it to 70, page 3 to 80, and then loading stops.
                if (!isMap && totalInspectionCount > inspectionList.Count)
                {
                    dataSourceRequest.Page += 1;
                    dataSourceRequest.PageSize = 35;
                    // This fetch passes an empty search string instead of searchFilter.
                    var inspectionListResult = await inspectionService.FetchPagedInspections(dataSourceRequest, sortBy, sortOrder, "");

                    if (inspectionList == null)
                    {
                        inspectionList = new List<InspectionListVM>();
                    }
                    List<InspectionListVM> newList = inspectionListResult.Data as List<InspectionListVM>;

                    // Rows are appended and the adapter gets the list itself, not a ToList copy as
                    // in RefreshInspectionList. An empty page changes nothing.
                    if (newList.Count > 0)
                    {
                        inspectionList.AddRange(newList);
                        inspectionListAdapter.UpdateList(inspectionList);
                    }
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Add chips on filters
        /// </summary>
        private void ShowFilters(Dictionary<string, Dictionary<string, string>> selectedFilters)
        {
            try
            {
                // Each filter key adds a parent chip whose text and second argument are both the
                // key. Each inner entry adds a chip showing its value with "key-innerKey-value" as
                // the second argument. For example, {"Status": {"1": "Open"}} gives "Status" and
                // "Open", the latter with "Status-1-Open". Any exception here is ignored, so no
                // error dialog appears.
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Visible;
                horizontalScrollView.Visibility = ViewStates.Visible;

                foreach (var filter in selectedFilters)
                {
                    //Add parent chips
                    this.chipGroup.AddView(AddFilter(Activity, filter.Key, filter.Key, this));

                    foreach (var inFilter in filter.Value)
                    {
                        this.chipGroup.AddView(AddFilter(Activity, inFilter.Value, filter.Key + "-" + inFilter.Key + "-" + inFilter.Value, this));
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hides the shared menu items this screen does not use. The map item shows only when
        /// online and the user may view; the filter item shows only with search permission. Both
        /// use black font-glyph icons at size 24.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.menu_send).SetVisible(false);
                menu.FindItem(Resource.Id.menu_edit).SetVisible(false);
                menu.FindItem(Resource.Id.action_location).SetVisible(false);
                menu.FindItem(Resource.Id.action_search).SetVisible(false);
                menu.FindItem(Resource.Id.action_step).SetVisible(false);

                mapItem = menu.FindItem(Resource.Id.action_map);

                //Show / Hide "Map" icon if module is enabled / disabled
                if (Config.IS_OFFLINE)
                {
                    mapItem.SetVisible(false);
                }
                else
                {
                    mapItem.SetVisible(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW));
                }

                filterItem = menu.FindItem(Resource.Id.action_filter);
                filterItem.SetVisible(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_SEARCH));

                FontIcons.SetMenuIcon(Context, filterItem, Resource.String.material_filter, Resource.Color.colorBlack, 24);

                FontIcons.SetMenuIcon(Context, mapItem, Resource.String.material_map, Resource.Color.colorBlack, 24);
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_filter:
                        // Opens the filter screen for this module with the current sort order, so
                        // it can show and return the sort along with the filters; the result goes
                        // to OnActivityResultAsync under request code 0.
                        Intent addFilter = new Intent(Activity, typeof(FilterActivity));
                        addFilter.PutExtra("module", "Inspection");
                        addFilter.PutExtra("sortBy", sortBy);
                        addFilter.PutExtra("sortOrder", sortOrder);
                        StartActivity(addFilter, OnActivityResultAsync, 0);
                        return false;
                    case Resource.Id.action_map:
                        // Toggling needs loaded rows, map view enabled for the module, and map
                        // settings present. Whether the list is visible decides the direction: a
                        // visible list switches to the map, otherwise it switches back to the
                        // list.
                        if (inspectionList.Count > 0)
                        {
                            gisFragment = new GisFragment("Inspection");

                            if (IsMapViewEnabled("Inspection") && gisFragment.CheckIfEsriSettingsAvailable())
                            {
                                if (recyclerView.Visibility == ViewStates.Visible)
                                {
                                    //bind all map fragment
                                    fab_add_inspection.Visibility = ViewStates.Gone;
                                    // The chips are made Invisible, not Gone, so the layout above
                                    // the map keeps its place.
                                    chipGroup.Visibility = ViewStates.Invisible;
                                    horizontalScrollView.Visibility = ViewStates.Invisible;
                                    
                                    frameLayout.Visibility = ViewStates.Visible;
                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.material_list_text_check, Resource.Color.colorBlack, 24);

                                    recyclerView.Visibility = ViewStates.Gone;
                                    filterItem.SetVisible(false);
                                    DisplayMap();
                                }
                                else
                                {
                                    // Returning to the list restores the add button under the same
                                    // rule as OnCreateView, except that it stays hidden while
                                    // offline.
                                    if (Config.IS_OFFLINE)
                                    {
                                        fab_add_inspection.Visibility = ViewStates.Gone;
                                    }
                                    else
                                    {
                                        fab_add_inspection.Visibility = WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                                    }

                                    chipGroup.Visibility = ViewStates.Visible;
                                    horizontalScrollView.Visibility = ViewStates.Visible;

                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.material_map, Resource.Color.colorBlack, 24);
                                    frameLayout.Visibility = ViewStates.Invisible;
                                    recyclerView.Visibility = ViewStates.Visible;
                                    if (isUserAllowedSearch)
                                    {
                                        filterItem.SetVisible(true);
                                    }
                                }
                            }
                        }
                        return false;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Gives the loaded rows to the GIS fragment and places it in the frame using this
        /// fragment's own FragmentManager. The "Please wait..." dialog is dismissed right after
        /// Commit on success and also on failure.
        /// </summary>
        private void DisplayMap()
        {
            var progressDialog = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                FragmentTransaction transaction = FragmentManager.BeginTransaction();
                gisFragment.insList = inspectionList;
                transaction.Replace(frameLayout.Id, gisFragment, "InspectionGisFragment");
                transaction.Commit();
                ProgressBarLoader.Dismiss(progressDialog);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressDialog);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// A 470 result with Ok opens the saved inspection's detail page, or does nothing if no
        /// "inspection" extra came back. Canceled with data only stores the returned sort order,
        /// without reloading. Any other Ok with data stores the sort order and applies the shared
        /// QuarevikAMFilter.filters.
        /// </summary>
        private async void OnActivityResultAsync(int requestCode, int resultCode, Intent data)
        {
            try
            {
                if (requestCode == 470 && resultCode == (int)Android.App.Result.Ok)
                {
                    if (data == null || string.IsNullOrEmpty(data.GetStringExtra("inspection")))
                    {
                        return;
                    }
                    newInspection = JsonConvert.DeserializeObject<InspectionVM>(data.GetStringExtra("inspection"));
                    InspectionDetailNavigation(-1);
                }
                else if (resultCode == (int)Android.App.Result.Canceled && data != null)
                {
                    // This branch does not check the request code, so a cancelled add activity
                    // that returns data also lands here.
                    sortBy = data.GetStringExtra("sortBy");
                    sortOrder = data.GetStringExtra("sortOrder");
                }
                else if (resultCode == (int)Android.App.Result.Ok && data != null)
                {
                    sortBy = data.GetStringExtra("sortBy");
                    sortOrder = data.GetStringExtra("sortOrder");
                    // The returned sort order is stored before the filters are applied, so the
                    // reload that follows uses it.
                    await OnApplyTreeFilter(QuarevikAMFilter.filters);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
