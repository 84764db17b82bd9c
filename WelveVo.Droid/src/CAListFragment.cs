/*
 * Shows condition assessments as a paged, searchable and filterable RecyclerView list, with a menu
 * toggle that swaps the list for a map fragment. OnCreateView wires the views, toolbar and search
 * box, and OnActivityCreated then either loads the first page through RefreshList and
 * RefreshCAList or puts a stored search into the SearchView, whose submit handler runs
 * UpdateSearchView, SearchCAList and RefreshList. RefreshCAList resets paging to page 1, and a
 * scroll listener calls LoadMoreData to append later pages to the same conditionAssessments list
 * that the adapter, the map and detail navigation all read. Results from the filter screen
 * (request 201) reload the list with the new sort, and results from the add screen (request 105)
 * open the new assessment's detail. Most methods catch their own exceptions and show them in an
 * error dialog instead of letting them propagate.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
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
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Services;
#endregion

namespace WelveVo.Droid
{
    /// <summary>
    /// List screen for condition assessments. It keeps the loaded rows, the server total, the
    /// search text and the view references as fields, so the lifecycle callbacks, menu handlers and
    /// async loaders all work on the same state.
    /// </summary>
    public  class CAListFragment : BaseListFragment
    {
        #region Variables
        /// <summary>
        /// Scroll container of chipGroup. Its visibility is always set together with chipGroup's.
        /// </summary>
        HorizontalScrollView horizontalScrollView;
        ConditionAssessmentService conditionAssessmentService;
        LookupService lookupService;
        /// <summary>
        /// The assessment returned by the add screen. CADetailNavigation(-1) reads its AssesmentID.
        /// </summary>
        ConditionAssessmentVM newCA;
        /// <summary>
        /// True while the map is shown in place of the list. The app bar offset listener reads it
        /// to keep the search box hidden in map mode.
        /// </summary>
        bool gisMode = false;
        /// <summary>
        /// Last page response from the service. It supplies Data, Total and AppliedFilter.
        /// </summary>
        DataSourceResult caListMaster;
        /// <summary>
        /// All rows loaded so far, in display order. Adapter positions index into it for item
        /// clicks and detail navigation.
        /// </summary>
        List<CAListVM> conditionAssessments;
        /// <summary>
        /// Total count reported by the server for the current query. LoadMoreData compares it with
        /// conditionAssessments.Count to decide whether another page exists.
        /// </summary>
        int totalCACount;
        CAListAdapter cAListAdapter;
        /// <summary>
        /// Menu item references are captured in OnPrepareOptionsMenu and later changed by
        /// OnOptionsItemSelected when switching modes.
        /// </summary>
        IMenuItem mapItem;
        IMenuItem filterItem;
        IMenuItem sortItem;
        IMenuItem cainfoitem;
        FrameLayout frameLayout;
        ChipGroup chipGroup;    
        TextView emptyView;
        Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Checked by LoadMoreData. No constructor shown assigns it.
        /// </summary>
        readonly bool isMap;
        // Whether we must get the full CA list from the server
        public bool isUserIdRequired = false;
        // Whether we must get the CA list from the server after search is applied
        public bool isSearchFilterApplied = false;
        /// <summary>
        /// Shown while a fetch runs and hidden on both the success and failure paths.
        /// </summary>
        ProgressBar progressBar;
        RecyclerView recyclerView;
        LinearLayoutManager mLayoutManager;
        CollapsingToolbarLayout collapsingToolbarLayout;
        AppBarLayout appBarLayout;
        FloatingActionButton fab_add_ca;
        Android.Support.V7.Widget.SearchView searchView;
        /// <summary>
        /// Cached from the search permission in InitViews. OnCreateView reads it right after
        /// InitViews to choose the toolbar layout.
        /// </summary>
        bool isUserAllowedSearch;
        AppCompatActivity activity;
        GisFragment gisFragment;
        /// <summary>
        /// Search text sent with the next RefreshCAList call. SearchCAList clears it after the
        /// fetch so later refreshes load the unfiltered list.
        /// </summary>
        public string searchFilter = string.Empty;       
        #endregion
        #region Constructor

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its search.
        /// </summary>
        public CAListFragment() : this("")
        {
        }
        /// <summary>
        /// Stores the search text to apply once the activity is created. It also sets the default
        /// sort of ascending "AssesmentDate" and the sort labels offered to the filter screen.
        /// </summary>
        public CAListFragment(string _searchString = "")
        {
            // Both services are taken from their shared Instance properties, not created per
            // fragment.
            conditionAssessmentService = ConditionAssessmentService.Instance;
            lookupService = LookupService.Instance;
            searchFilter = _searchString;      
            sortOptions = new string[] { "Number", "Date", "Start Date", "End Date", "Priority", "Days Active" };
            sortBy = "AssesmentDate";
            sortOrder = "asc";
        }
        #endregion
        #region LifeCycle Methods
        /// <summary>
        /// Setting HasOptionsMenu makes Android call OnPrepareOptionsMenu and OnOptionsItemSelected
        /// for this fragment.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Inflates the layout and binds the views. InitViews and SetToolbar must run first,
        /// because the branch below uses isUserAllowedSearch, collapsingToolbarLayout and toolbar,
        /// which they set.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_ca_list, container, false);
            try
            {
                InitViews(view);
                SetToolbar(view);
                // Without search permission the title goes on the plain toolbar and the search box
                // is removed. With it, the title moves to the collapsing layout and the search box
                // stays expanded but unfocused, so the keyboard does not open.
                if (!isUserAllowedSearch)
                {
                    this.collapsingToolbarLayout.TitleEnabled = false;
                    this.toolbar.Title = QuarevikAMCaption.Get("ConditionAssessment", "LblConditionAssessment");
                    searchView.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.collapsingToolbarLayout.TitleEnabled = true;                    
                    this.collapsingToolbarLayout.Title = QuarevikAMCaption.Get("ConditionAssessment", "LblConditionAssessment");                    
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.TextAppearanceSearch);
                    searchView.DispatchSetActivated(true);
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();
                    // Only submitted, non-empty queries trigger a search, and spaces are stripped
                    // first, so "AB 12" searches for "AB12". The permission is checked again at
                    // submit time.
                    searchView.QueryTextSubmit += async (s, e) =>
                    {
                        if (QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_SEARCH) && e.NewText != "")
                        {
                            await UpdateSearchView(e.NewText.Replace(" ", string.Empty));
                        }
                    };

                    // Adds the app bar offset listener that shows the search box only when the bar
                    // is fully expanded.
                    SetCollapsingToolbarTitle();
                }

                // once screen is loaded, don't need filters
                chipGroup.Visibility = ViewStates.Gone;
                // Chips start hidden. ShowFilters shows them once the server reports applied
                // filters.
                horizontalScrollView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;

        }

        /// <summary>
        /// Runs after the view exists, so it can click the add button or push a query into the
        /// SearchView.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // A one-shot request to open the add screen at once. Clearing the flag after the
                // simulated click stops it from firing again when the fragment is re-created.
                if (fromHotSpotAddNew)
                {
                    if(QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD))
                    {
                        fab_add_ca.PerformClick();
                    }                    
                    fromHotSpotAddNew = false;
                }

                // With no stored search, the first page loads directly. With a search,
                // SetQuery(..., true) submits the query, and the QueryTextSubmit handler then does
                // the load. That handler is attached only when the user may search.
                if (string.IsNullOrEmpty(searchFilter))
                {
                    if (QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW))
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
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        #endregion
        #region Overridden Methods

        /// <summary>
        /// Finds the list-area views and wires the add button, which is shown only with add
        /// permission. It also caches the search permission and sets up the RecyclerView.
        /// </summary>
        private void InitViews(View view)
        {
            try
            {
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.frame_gis);
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.chip_group);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.chip_scrollview);
                emptyView = view.FindViewById<TextView>(Resource.Id.emptyView);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);               
                fab_add_ca = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_ca);
                fab_add_ca.Visibility = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;              
                // The add button's icon is drawn from a font glyph at size 20, in white.
                FontIcons.SetFabImageDrawable(Activity, fab_add_ca, Resource.String.ic_Add, Resource.Color.white, 20 /*size*/);             
                fab_add_ca.Click += fab_add_ca_Click;
                searchView = view.FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.SearchWO);
                isUserAllowedSearch = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_SEARCH);
                SetRecyclerView(view);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }       

        /// <summary>
        /// Makes the fragment's toolbar the activity's support action bar, so the options menu
        /// callbacks target it. The cast assumes the host is an AppCompatActivity.
        /// </summary>
        private void SetToolbar(View view)
        {
            try
            {
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapseToolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appbar);
                toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar);
                activity = (AppCompatActivity)Activity;                
                activity.SetSupportActionBar(toolbar);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets a vertical linear layout with a custom divider drawable between rows.
        /// mLayoutManager is kept because SetCAList hands it to the scroll listener that detects
        /// the end of the list.
        /// </summary>
        private void SetRecyclerView(View view)
        {
            try
            {
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.scrollView);
                var animator = recyclerView.GetItemAnimator() as SimpleItemAnimator;
                animator.SupportsChangeAnimations = true;
                // HasFixedSize tells the RecyclerView that adapter content changes do not resize
                // the RecyclerView itself.
                recyclerView.HasFixedSize = true;
                // Set the layout manager
                mLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
                recyclerView.SetLayoutManager(mLayoutManager);
                //Set divider
                var dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
                recyclerView.AddItemDecoration(dividerItemDecoration);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }      

        /// <summary>
        /// Opens the add screen with an empty assessment serialized to JSON under
        /// "conditionAssessment". Request code 105 is matched in OnActivityResult to read back the
        /// saved assessment.
        /// </summary>
        private void fab_add_ca_Click(object sender, EventArgs e)
        {
            try
            {
                var conditionAssessmentAddIntent = new Intent(Activity, typeof(ConditionAssessmentAddActivity));
                conditionAssessmentAddIntent.PutExtra("conditionAssessment", JsonConvert.SerializeObject(new ConditionAssessmentVM()));
                StartActivityForResult(conditionAssessmentAddIntent, 105);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Drops focus so the keyboard closes, and marks a search as active. SearchCAList needs
        /// that flag to treat the text as a new search instead of a cleared one.
        /// </summary>
        private async Task UpdateSearchView(string searchText)
        {
            try
            {               
                searchView.ClearFocus();
                isSearchFilterApplied = true;
                await SearchCAList(searchText);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        #endregion
        #region Menu Actions

        /// <summary>
        /// Handles the filter and map/list toggle items. Both return false once handled, and other
        /// items go to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    // Passes the current sort so the filter screen can show it. The result comes
                    // back under request code 201.
                    case Resource.Id.menu_gotofilter:
                        var filterIntent = new Intent(Activity, typeof(FilterActivity));
                        filterIntent.PutExtra("module", "ConditionAssessment");
                        filterIntent.PutExtra("sortBy", sortBy);
                        filterIntent.PutExtra("sortOrder", sortOrder);
                        StartActivityForResult(filterIntent, 201);
                        return false;

                    // Nothing happens when no rows are loaded, when map view is disabled for this
                    // module, or when the map fragment reports its settings missing. A fresh
                    // GisFragment is built on every toggle.
                    case Resource.Id.menu_map_swicth:
                        if (conditionAssessments.Count > 0)
                        {
                            gisFragment = new GisFragment("ConditionAssessment");
                            if (IsMapViewEnabled("ConditionAssessment") && gisFragment.CheckIfEsriSettingsAvailable())
                            {
                                // The list's visibility decides the current mode. If the list is
                                // visible, the code switches to the map: it hides the list, chips,
                                // add button and filter item, swaps the menu icon and loads the
                                // map fragment.
                                if (recyclerView.Visibility == ViewStates.Visible)
                                {
                                    fab_add_ca.Visibility = ViewStates.Gone;
                                    chipGroup.Visibility = ViewStates.Invisible;
                                    horizontalScrollView.Visibility = ViewStates.Invisible;
                                    frameLayout.Visibility = ViewStates.Visible;
                                    gisMode = true;
                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.ic_Flat_View, Resource.Color.white, 24 /*size*/);
                                    recyclerView.Visibility = ViewStates.Gone;
                                    filterItem.SetVisible(false);
                                    DisplayMap();                                                                        
                                }
                                else
                                {
                                    // hide add CA button is in offline mode
                                    if (Config.IS_OFFLINE)
                                    {
                                        fab_add_ca.Visibility = ViewStates.Gone;
                                    }
                                    else
                                    {
                                        fab_add_ca.Visibility = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;                   
                                    }                                    
                                    chipGroup.Visibility = ViewStates.Visible;
                                    horizontalScrollView.Visibility = ViewStates.Visible;
                                    gisMode = false;
                                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.ic_Graph, Resource.Color.white, 24 /*size*/);
                                    frameLayout.Visibility = ViewStates.Invisible;
                                    recyclerView.Visibility = ViewStates.Visible;
                                    if (isUserAllowedSearch)
                                        filterItem.SetVisible(true);
                                }
                            }                                                                                    
                        }
                        return false;
                }
                return base.OnOptionsItemSelected(item);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Gives the map fragment the rows loaded so far, then places it in frameLayout under the
        /// tag "CAGisFragment". The progress dialog is dismissed on both the success and error
        /// paths.
        /// </summary>
        void DisplayMap()
        {
            var dialog = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                var transaction = FragmentManager.BeginTransaction();                
                gisFragment.assessmentList = conditionAssessments;
                transaction.Replace(frameLayout.Id, gisFragment, "CAGisFragment");
                transaction.Commit();
                ProgressBarLoader.Dismiss(dialog);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(dialog);
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Hides the shared menu items that this screen does not use. Filter visibility follows the
        /// search permission, and the map toggle is hidden offline or without view permission. Both
        /// icons are redrawn as font glyphs, with the map icon reset to the list-mode glyph.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {            
            menu.FindItem(Resource.Id.menu_info0).SetVisible(false);
            menu.FindItem(Resource.Id.menu_camera).SetVisible(false);
            menu.FindItem(Resource.Id.menu_print).SetVisible(false);
            menu.FindItem(Resource.Id.menu_delete).SetVisible(false);

            filterItem = menu.FindItem(Resource.Id.menu_gotofilter);
            filterItem.SetVisible(QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_SEARCH));
            mapItem = menu.FindItem(Resource.Id.menu_map_swicth);

            if (Config.IS_OFFLINE)
            {
                mapItem.SetVisible(false);
            }
            else
            {
                mapItem.SetVisible(QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW));
            }
            FontIcons.SetMenuIcon(Context, filterItem, Resource.String.ic_Filter, Resource.Color.white, 24 /*size*/);
            FontIcons.SetMenuIcon(Context, mapItem, Resource.String.ic_Graph, Resource.Color.white, 24 /*size*/);
            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Only Result.Ok results are handled. Cancelled filter or add screens leave the list as it
        /// is.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                if (resultCode == (int)Result.Ok)
                {
                    if (requestCode == 201)
                    {
                        // The filter screen returns the sort choice directly. The filters
                        // themselves are read from the shared QuarevikAMFilter.filters.
                        sortBy = data.GetStringExtra("sortBy");
                        sortOrder = data.GetStringExtra("sortOrder");
                        await OnApplyTreeFilter(QuarevikAMFilter.filters);
                        return;
                    }
                    else if (requestCode == 105)
                    {
                        // The add screen returns the saved assessment as JSON. Without it, no
                        // detail screen is opened.
                        if (data != null)
                        {
                            string state = data.GetStringExtra("conditionAssessment");
                            if (!string.IsNullOrEmpty(state))
                            {
                                newCA = JsonConvert.DeserializeObject<ConditionAssessmentVM>(state);
                                // Open CA detail screen with back button to bring user back to CA list screen
                                CADetailNavigation(-1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Skips the fetch once the fragment's view has been destroyed or the user lacks view
        /// permission, since RefreshCAList touches the views.
        /// </summary>
        public async override Task RefreshList()
        {
            try
            {
                if (View != null && QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW))
                {
                    await RefreshCAList();
                }
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        #endregion
        #region CA Methods

        /// <summary>
        /// Generic function to refresh list of CAs
        /// </summary>
        /// <returns></returns>
        private async Task RefreshCAList()
        {
            // Reloads from page 1 with 35 rows per page, using the current sort, search text and
            // user-id flag. The result replaces the loaded rows and the total instead of appending
            // to them.
            progressBar.Visibility = ViewStates.Visible;
            try
            {
                // Chips are cleared before the fetch and rebuilt only if the response has applied
                // filters, so an unfiltered result leaves no chips.
                chipGroup.RemoveAllViews();
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;
                caListMaster = await conditionAssessmentService.FetchPagedConditionAssessments(dataSourceRequest, sortBy, sortOrder, searchFilter, isUserIdRequired);

                if (conditionAssessments == null)
                {
                    conditionAssessments = new List<CAListVM>();
                }
                

                conditionAssessments = caListMaster.Data as List<CAListVM>;

                totalCACount = caListMaster.Total;
                if (caListMaster.AppliedFilter.Any())
                {
                    ShowFilters(caListMaster.AppliedFilter);
                }
                // Either way, the adapter is created on the first load and updated on later ones.
                // The empty-state text shows only when the server total is zero.
                if (totalCACount > 0)
                {
                    if (recyclerView.GetAdapter() == null)
                    {
                        SetCAList();
                    }
                    else
                    {
                        cAListAdapter.UpdateList(conditionAssessments);
                    }

                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (recyclerView.GetAdapter() == null)
                    {
                        SetCAList();
                    }
                    else
                    {
                        cAListAdapter.UpdateList(caListMaster.Data as List<CAListVM>);
                    }
                    emptyView.Visibility = ViewStates.Visible;
                }

                // The user-id option applies to one fetch only. It is reset after a successful
                // load, so later refreshes go back to the normal query.
                isUserIdRequired = false;
                progressBar.Visibility = ViewStates.Gone;

            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// Search CAList
        /// </summary>
        /// <param name="searchQuery">Text to search on CAList</param>
        /// <returns></returns>
        async Task SearchCAList(string searchQuery)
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
                    // Inside this branch searchFilter names the custom filter marked
                    // IsSearchFilter, not the field. Removing it lets the refresh return results
                    // without the earlier search.
                    var searchFilter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
                    if (searchFilter != null)
                    {
                        dataSourceRequest.CustomFilters.Remove(searchFilter);
                    }

                }
                await RefreshList();

                // Cleared after the fetch, so paging and later refreshes do not repeat the search
                // text.
                searchFilter = string.Empty;
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Removes search query chip ain screen
        /// </summary>
        /// <param name="searchText">search text for CA</param>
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
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }     

        /// <summary>
        /// Shows the applied filters as chips
        /// </summary>
        /// <param name="selectedFilters"></param>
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

                    foreach (var t in filter.Value)
                        chipGroup.AddView(AddFilter(Activity, t.Value, filter.Key + "-" + t.Key + "-" + t.Value, this));
                }
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }        

        /// <summary>
        /// Adds the next page of 35 rows when the server total exceeds the rows loaded. With a
        /// total of 80, pages 2 and 3 raise the count to 70 and then 80, after which nothing more
        /// is fetched.
        /// </summary>
        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                if (!isMap)
                {
                    if (totalCACount > conditionAssessments.Count)
                    {
                        dataSourceRequest.Page += 1;
                        dataSourceRequest.PageSize = 35;
                        // Paging sends an empty search string and no user-id option, whatever the
                        // first page was loaded with.
                        caListMaster = await conditionAssessmentService.FetchPagedConditionAssessments(dataSourceRequest, sortBy, sortOrder, "", false);
                        var z = caListMaster.Data as List<CAListVM>;
                        conditionAssessments.AddRange(z);

                        // The adapter gets the whole combined list, not just the new page.
                        if (conditionAssessments.Count > 0)
                        {
                            cAListAdapter.UpdateList(conditionAssessments);
                        }
                    }
                }

                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Creates the adapter from a copy of the loaded rows and attaches it, together with the
        /// infinite-scroll listener and the click handlers. It is called only when the RecyclerView
        /// has no adapter yet, so these handlers are added once.
        /// </summary>
        void SetCAList()
        {
            bool isMapViewEnabled = IsMapViewEnabled("ConditionAssessment");
            cAListAdapter = new CAListAdapter(Activity, conditionAssessments.ToList(), isMapViewEnabled);
            recyclerView.SetAdapter(cAListAdapter);
            var scrollListener  = new RecyclerOnScroll(mLayoutManager);
            scrollListener.LoadMoreEvent += async (sender, e)
                 => {
                     await LoadMoreData();
                 };
            recyclerView.AddOnScrollListener(scrollListener);
            // caClick gives an adapter position, which CADetailNavigation uses to index
            // conditionAssessments.
            cAListAdapter.caClick += (sender, e) => { CADetailNavigation(e); };
            // A row tap toggles that assessment's ID in the adapter's viewIds set.
            // NotifyItemChanged then rebinds only that row so its look follows the new state.
            cAListAdapter.ItemClick += (sender, e) =>
            {
                if (cAListAdapter.viewIds.Contains(conditionAssessments[e].AssesmentID))
                {
                    cAListAdapter.viewIds.Remove(conditionAssessments[e].AssesmentID);
                }
                else
                {
                    cAListAdapter.viewIds.Add(conditionAssessments[e].AssesmentID);
                }

                cAListAdapter.NotifyItemChanged(e);
            };
            cAListAdapter.mapClick += (sender, e) => {; };
        }

        /// <summary>
        /// Works only when hosted by MainActivity. It stores the chosen row on the activity and
        /// asks it to show the map, naming this fragment as the caller.
        /// </summary>
        private void OpenCAOnMap(int position)
        {
            try
            {
                if (Activity is MainActivity)
                {
                    MainActivity mainActivity = (MainActivity)Activity;
                    mainActivity.caListVM = conditionAssessments[position];
                    mainActivity.DisplayMap("CAListFragment");                    
                }
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens CA detail screen
        /// </summary>
        /// <param name="position">CA position - if -1 open first CA</param>
        private void CADetailNavigation(int position)
        {
            try
            {
                Android.Support.V4.App.Fragment fragment;
                if (position == -1)
                {
                    fragment = new CADetailFragment(newCA.AssesmentID);
                }
                else
                {
                    fragment = new CADetailFragment(conditionAssessments[position].AssesmentID);
                }
                // AddToBackStack keeps this list under the detail screen, so Back returns to it.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("CAListFragment").Replace(Resource.Id.frame_layout, fragment, "CADetailFragment").Commit();
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Set app bar offset changed listener - To set title in app bar based on scroll up/down
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            int scrollRange;

            try
            {
                scrollRange = -1;
                appBarLayout.OffsetChanged += (object sender, AppBarLayout.OffsetChangedEventArgs args) =>
                {
                    if (!gisMode)
                    {
                        if (scrollRange == -1)
                        {
                            scrollRange = appBarLayout.TotalScrollRange;
                        }
                        int tmp = Math.Abs(args.VerticalOffset);
                        var maxValue = appBarLayout.TotalScrollRange;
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
                        {
                            scrollRange = appBarLayout.TotalScrollRange;
                        }
                        int tmp = Math.Abs(args.VerticalOffset);
                        var maxValue = appBarLayout.TotalScrollRange;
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
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        #endregion
    }
}
