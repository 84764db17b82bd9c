/*
 * Shows a list of assets that loads in pages and can be filtered and searched, and can switch to a
 * map view hosted in a GisFragment. OnCreateView wires up the toolbar, the search box, the
 * recycler view and the buttons. OnActivityCreated then picks the mode from the AssetTreeFragment
 * it finds by tag: normal browsing, attaching to a work order, or attaching to an inspection. It
 * then loads the first page through RefreshList, or through SearchAssetOnServer when a search was
 * passed in. Scrolling calls LoadMoreData, which adds the next page to assetList. The methods
 * share dataSourceRequest, searchFilter, isSearchFilterApplied and the inherited mode flags.
 * Results from launched activities come back through the single callback slot that StartActivity
 * fills.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Chip;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid
{
    public class AssetListFragment : BaseListFragment
    {
        public AssetListVM selectedAsset = new AssetListVM();
        /// <summary>
        /// Assets the user has picked while attaching. ToggleAssetSelectCheck maintains this list
        /// and AttachAssetAsync hands it to the work order or the inspection screen.
        /// </summary>
        public List<AssetListVM> selectedAssets = new List<AssetListVM>();

        private HorizontalScrollView horizontalScrollView;
        /// <summary>
        /// Set once in OnCreateView from the search permission. It decides whether the search box
        /// exists at all or the plain toolbar title is shown.
        /// </summary>
        private bool isUserAllowedSearch;
        /// <summary>
        /// The asset returned by the add screen. AIDetailNavigation reads it when it is called with
        /// index -1.
        /// </summary>
        private AssetVM newAsset;
        private ProgressBar progressBar;
        private RecyclerView recyclerView;
        private ChipGroup chipGroup;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private SearchView searchView;
        private SearchView.SearchAutoComplete searchAutoComplete;
        private TextView txtEmpty;
        private TextView txtSave;
        /// <summary>
        /// Both menu items are captured in OnPrepareOptionsMenu. OnOptionsItemSelected uses them to
        /// swap the map icon and hide the filter, so the menu must be prepared first.
        /// </summary>
        private IMenuItem mapItem;
        private IMenuItem filterItem;
        private FrameLayout frameLayout;
        private AssetListAdapter assetListAdapter;
        /// <summary>
        /// The total match count reported by the server. LoadMoreData compares it with
        /// assetList.Count to decide whether another page exists.
        /// </summary>
        private int assetCount;
        /// <summary>
        /// Stays null until the Map menu item is chosen. The search handlers send text to the map
        /// only when this is set and frameLayout is visible; otherwise search runs against the
        /// list.
        /// </summary>
        private GisFragment gisFragment;
        /// <summary>
        /// A single pending result handler. StartActivity fills it and OnActivityResult runs it
        /// once and then clears it.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        private AssetInventoryService assetInventoryService;
        /// <summary>
        /// The rows currently loaded. RefreshList replaces this list and LoadMoreData appends to
        /// it. Positions raised by adapter events index directly into it.
        /// </summary>
        private List<AssetListVM> assetList = new List<AssetListVM>();
        private FloatingActionButton fab_add_asset;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its tree filters or
        /// search.
        /// </summary>
        public AssetListFragment() : this(new List<EntityFilter>())
        {
        }
        /// <summary>
        /// Sorts by asset name ascending by default. A non-empty search filter makes
        /// OnActivityCreated run a server search instead of a plain refresh.
        /// </summary>
        public AssetListFragment(List<EntityFilter> _treeFilters, string _searchFilter = "")
        {
            assetInventoryService = AssetInventoryService.Instance;
            treeFilters = _treeFilters;
            sortBy = "AssetName";
            sortOrder = "asc";
            searchFilter = _searchFilter;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, Android would not call OnPrepareOptionsMenu or OnOptionsItemSelected
            // for this fragment, and the filter and map items would not work.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.fragment_list, container, false);
            try
            {
                // Get Control from layout
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.chipGroup);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.horizontalscrollview);

                progressBar = view.FindViewById<ProgressBar>(Resource.Id.recyclerViewProgressBar);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appBarLayout);
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView_id);

                // Enabling change animations makes the per-row updates from NotifyItemChanged and
                // UpdateItem animate in place.
                var animator = (SimpleItemAnimator)recyclerView.GetItemAnimator();
                animator.SupportsChangeAnimations = true;

                // Initialize the frameLayout variable
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.gisFragment);

                // Set Toolbar
                Android.Support.V7.Widget.Toolbar toolbarHome = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.anim_toolbar);
                toolbarHome.Title = string.Empty;
                var parentActivity = (AppCompatActivity)Activity;
                // The inflated toolbar becomes the activity's support action bar, so this
                // fragment's options menu is drawn there. Home-as-up shows the navigation icon
                // handled just below.
                parentActivity.SetSupportActionBar(toolbarHome);
                parentActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                parentActivity.SupportActionBar.SetDisplayShowTitleEnabled(true);
                // The back arrow hands control to the host activity's ReplaceView. Host activities
                // of any other type ignore the click.
                toolbarHome.NavigationClick += (sender, e) =>
                {
                    if (Activity is MainActivity)
                    {
                        ((MainActivity)Activity).ReplaceView();
                    }
                    else if (Activity is AttachAssetActivity)
                    {
                        ((AttachAssetActivity)Activity).ReplaceView();
                    }

                };

                searchView = view.FindViewById<SearchView>(Resource.Id.action_search_assset);
                searchAutoComplete = (SearchView.SearchAutoComplete)searchView.FindViewById(Resource.Id.search_src_text);
                // Users without search permission get a fixed toolbar title and no search box.
                // Users with it get the title on the collapsing toolbar and a search box that is
                // shown only while the bar is expanded.
                isUserAllowedSearch = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_SEARCH);
                if (isUserAllowedSearch == false)
                {
                    // Set the Title for the SerchView to AssetInventory
                    collapsingToolbarLayout.TitleEnabled = false;
                    toolbarHome.Title = QuarevikAMCaption.Get("AssetInventory", "TitleAssetInventory");
                    searchView.Visibility = ViewStates.Gone;
                }
                else
                {
                    collapsingToolbarLayout.TitleEnabled = true;
                    collapsingToolbarLayout.Title = QuarevikAMCaption.Get("AssetInventory", "TitleAssetInventory");
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.CollapsingToolbarLayoutTitle);
                    // Hooks app bar offset changes so that the search box hides as soon as the bar
                    // starts to collapse.
                    SetCollapsingToolbarTitle();

                    // Picking a suggestion puts its text in the box without submitting, because
                    // SetQuery is called with false. Only in map mode is the text also passed to
                    // GisFragment, together with the search view, and OnApplySearch awaited; in
                    // list mode picking a suggestion does not change the list.
                    searchAutoComplete.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) =>
                    {
                        try
                        {
                            TextView selectedText = (TextView)e.View;
                            // Check if the selected text is not null or whitespace
                            if (!string.IsNullOrWhiteSpace(selectedText.Text))
                            {
                                // Apply the selected text in the search bar
                                searchView.SetQuery(selectedText.Text.ToString().Trim(), false);
                                // Add marker to GIS fragment if visible
                                if (gisFragment != null && frameLayout.Visibility == ViewStates.Visible)
                                {
                                    gisFragment.searchView = searchView;

                                    gisFragment.searchFilter = selectedText.Text.ToString();
                                    await gisFragment.OnApplySearch();


                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            var message = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };

                    // In list mode typing does nothing; the list is searched only on submit. In
                    // map mode each change asks for address suggestions.
                    searchView.QueryTextChange += (s, e) =>
                    {
                        // Search suggested addresses
                        if (gisFragment != null && frameLayout.Visibility == ViewStates.Visible)
                        {
                            SearchAddressAsync(e.NewText);
                        }
                    };

                    // An empty submit is ignored. In map mode it fetches suggestions and opens the
                    // dropdown, clearing focus first so the keyboard closes. In list mode it sets
                    // isSearchFilterApplied, so that SearchAssetOnServer starts a fresh request
                    // with the trimmed text.
                    searchView.QueryTextSubmit += async (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.NewText))
                        {
                            // Add marker to GIS fragment if visible
                            if (gisFragment != null && frameLayout.Visibility == ViewStates.Visible)
                            {
                                SearchAddressAsync(e.NewText);
                                searchView.ClearFocus();
                                searchAutoComplete.ShowDropDown();
                            }
                            else
                            {
                                isSearchFilterApplied = true;
                                await SearchAssetOnServer(e.NewText.Trim());
                                searchView.ClearFocus(); // Hide the keyboard
                            }




                        }
                    };
                    // Keeps the search view permanently expanded, then drops focus so the keyboard
                    // does not open when the screen first shows.
                    searchView.DispatchSetActivated(true);
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();
                }

                SetRecyclerView();

                // Get control from layout
                fab_add_asset = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_asset);
                // This is only the first visibility rule. OnActivityCreated hides the button again
                // when the list is opened for attaching.
                fab_add_asset.Visibility = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                FontIcons.SetFabImageDrawable(Activity, fab_add_asset, Resource.String.md_add, Resource.Color.white, 20);
                fab_add_asset.Click += Fab_Add_Asset_Click;
                txtSave = view.FindViewById<TextView>(Resource.Id.txtSave);
                // txtSave is the confirm control for attaching the selected assets.
                // OnActivityCreated shows it only in the two attach modes.
                txtSave.Click += AttachAssetAsync;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Trying to search assets from suggested list.
        /// </summary>
        /// <param name="searchText"></param>
        private async void SearchAddressAsync(string searchText)
        {
            try
            {
                // Suggestions are requested only from three characters on: "ab" makes no call and
                // "abc" does. When a lookup returns no suggestions, the previous adapter and its
                // entries stay in place. Callers do not await this async void method, so failures
                // are reported only by its own catch.
                if (!string.IsNullOrEmpty(searchText) && searchText.Length > 2)
                {
                    // Add marker to GIS fragment if visible
                    if (gisFragment != null && frameLayout.Visibility == ViewStates.Visible)
                    {
                        List<string> suggestions = await gisFragment.GetAddressSuggestions(searchText);
                        if (suggestions.Count > 0)
                        {
                            ArrayAdapter<string> suggestedAddress = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleDropDownItem1Line, suggestions);
                            searchAutoComplete.Adapter = suggestedAddress;
                        }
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
        /// Sends selectedAssets to whichever flow opened the list. The work order detail fragment
        /// found by tag "WorkOrderDetailFragment" takes priority; otherwise, in inspection mode,
        /// the AttachAssetActivity host receives them. An empty selection only hides the spinner.
        /// </summary>
        private async void AttachAssetAsync(object sender, EventArgs e)
        {
            try
            {
                if (selectedAssets.Any())
                {
                    progressBar.Visibility = ViewStates.Visible;
                    var woAddFragment = (WODetailFragment)Activity.SupportFragmentManager.FindFragmentByTag("WorkOrderDetailFragment");

                    if (woAddFragment != null)
                    {
                        if (selectedAssets.Any())
                        {
                            // The back stack is popped back to the work order detail before the
                            // assets are attached. This pops three levels when a child tree
                            // fragment is in the stack, two otherwise.
                            if ((AssetChildTreeFragment)Activity.SupportFragmentManager.FindFragmentByTag("AssetChildTreeFragment") != null)
                            {
                                ReplaceView(3);
                            }
                            else
                            {
                                ReplaceView(2);
                            }
                            await woAddFragment.AttachAssets(selectedAssets);
                        }
                    }
                    else if (isInspectionAssetAdd)
                    {
                        if (Activity is AttachAssetActivity)
                        {
                            ((AttachAssetActivity)Activity).AttachAssets(selectedAssets);
                        }
                    }

                    progressBar.Visibility = ViewStates.Gone;
                }
                else
                {
                    progressBar.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Go Back
        /// </summary>
        public void ReplaceView(int noOfFragments)
        {
            try
            {
                // Counts noOfFragments entries down from the top of the stack. With 5 entries and
                // noOfFragments 2, it takes index 3. The flag 1 is the inclusive pop, so entry 3
                // and everything above it are removed, which leaves 3 entries. Any failure, for
                // example a stack shallower than requested, ends in the error dialog.
                var backStateName = Activity.SupportFragmentManager.GetBackStackEntryAt(Activity.SupportFragmentManager.BackStackEntryCount - noOfFragments);
                if (backStateName != null)
                {
                    Activity.SupportFragmentManager.PopBackStack(backStateName.Id, 1);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void Fab_Add_Asset_Click(object sender, EventArgs e)
        {
            try
            {
                // These flags tell AddAssetActivity to create a new top-level asset. The bundle
                // also carries an empty AssetVM as JSON under "model", and the whole bundle goes
                // in the "data" extra.
                Bundle bundle = new Bundle();
                bundle.PutBoolean("addNew", true);
                bundle.PutBoolean("addNewChild", false);
                bundle.PutBoolean("showUpdateAddressCells", true);
                AssetVM assetM = new AssetVM();
                bundle.PutString("model", JsonConvert.SerializeObject(assetM));
                var intent = new Intent(Activity, typeof(AddAssetActivity));
                intent.PutExtra("data", bundle);
                // Request code 210 is how OnActivityResultAsync recognises that the add screen
                // returned, as opposed to the filter screen.
                StartActivity(intent, OnActivityResultAsync, 210);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // fromHotSpotAddNew opens the add screen straight away if the user may add. The
                // flag is cleared afterwards so this happens only once.
                if (fromHotSpotAddNew)
                {
                    if (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD))
                    {
                        fab_add_asset.PerformClick();
                    }
                    fromHotSpotAddNew = false;
                }
                // The asset tree fragment found by tag decides the mode. In work-order or
                // inspection attach mode, the add button is hidden and the save control is shown.
                var assetFragment = (AssetTreeFragment)Activity.SupportFragmentManager.FindFragmentByTag("AssetTreeFragment");

                if (assetFragment != null && assetFragment.isWOAssetAdd)
                {
                    fab_add_asset.Visibility = ViewStates.Gone;
                    isWOAssetAdd = true;
                    txtSave.Visibility = ViewStates.Visible;
                }
                else if (assetFragment != null && assetFragment.isInspectionAssetAdd)
                {
                    fab_add_asset.Visibility = ViewStates.Gone;
                    isInspectionAssetAdd = true;
                    txtSave.Visibility = ViewStates.Visible;
                }
                else
                {
                    // The inherited flags are read before they are reset. A flag set earlier
                    // therefore still hides the add button on this pass, and is cleared only
                    // afterwards.
                    fab_add_asset.Visibility = (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD) && !isWOAssetAdd && !isInspectionAssetAdd) ? ViewStates.Visible : ViewStates.Gone;
                    isWOAssetAdd = false;
                    isInspectionAssetAdd = false;
                    txtSave.Visibility = ViewStates.Gone;
                }

                // Without an incoming search, the list loads only for users with view permission;
                // otherwise it stays unloaded.
                if (string.IsNullOrEmpty(searchFilter))
                {
                    if (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW))
                    {
                        await RefreshList();
                    }
                }
                else
                {
                    /// For Querying the search when coming from map
                    if (string.IsNullOrEmpty(searchView.Query))
                    {
                        // The incoming search text is shown in the box only when the box is empty,
                        // so text the user already typed is kept.
                        searchView.SetQuery(searchFilter, false);
                    }

                    // Set so that SearchAssetOnServer treats this as a new search and builds a
                    // fresh request.
                    isSearchFilterApplied = true;

                    await SearchAssetOnServer(searchFilter);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            // Only one callback is held at a time. Starting a second activity before the first
            // returns replaces the first handler.
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The callback runs once and is then cleared. A result that arrives with no stored
            // callback goes only to the base implementation.
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                _resultCallback = null;
            }
        }

        public void RemoveSearchItem(string searchText)
        {
            try
            {
                // Brute force search fix to refresh
                searchView.SetQuery("", false);
                searchView.ClearFocus();
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Gone;
                horizontalScrollView.Visibility = ViewStates.Gone;
                isSearchFilterApplied = false;

                var searchFilterObj = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
                if (searchFilterObj != null)
                {
                    dataSourceRequest.CustomFilters.Remove(searchFilterObj);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ShowFilters(Dictionary<string, Dictionary<string, string>> selectedFilters)
        {
            try
            {
                chipGroup.RemoveAllViews();
                foreach (var item in selectedFilters)
                {
                    // Skips groups whose key contains "IsActive" or "Tree Filter". For every other
                    // group it adds one chip with the group name and one chip per value. The value
                    // chips get the id key-valueKey-value, so group "Status" with entry 3 to
                    // "Open" gives "Status-3-Open".
                    if (!item.Key.Contains("IsActive") && !item.Key.Contains("Tree Filter"))
                    {
                        chipGroup.Visibility = ViewStates.Visible;
                        horizontalScrollView.Visibility = ViewStates.Visible;

                        chipGroup.AddView(AddFilter(Activity, item.Key, item.Key, this));
                        foreach (var val in item.Value)
                        {
                            string _id = item.Key + "-" + val.Key + "-" + val.Value;
                            chipGroup.AddView(AddFilter(Activity, val.Value, _id, this));
                        }
                    }
                }
            }

            catch (Exception ex)
            {
            }

        }
        public override async Task RefreshList()
        {
            try
            {
                // Rebuilds the request on each refresh. It sets or removes the IsActive filter,
                // then adds each tree filter that CustomFilters does not already contain, so
                // repeated refreshes do not duplicate them.
                chipGroup.RemoveAllViews();
                progressBar.Visibility = ViewStates.Visible;
                SetActiveFilter();
                if (treeFilters != null && treeFilters.Count > 0)
                {
                    foreach (var filter in treeFilters)
                    {
                        if (!dataSourceRequest.CustomFilters.Contains(filter))
                        {
                            dataSourceRequest.CustomFilters.Add(filter);
                        }
                    }

                    string parentId = string.Empty;

                    var filterItem = treeFilters.LastOrDefault().CustomFilters.FirstOrDefault();

                    if (filterItem != null)
                    {
                        parentId = filterItem.FilterName;
                    }
                }
                // Resetting to page 1 makes LoadMoreData continue from page 2. The page size of 35
                // must match the one LoadMoreData uses.
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;
                var dsResult = await assetInventoryService.FetchPagedAssets(dataSourceRequest, sortBy, sortOrder, searchFilter, false);
                if (dsResult == null)
                {
                    assetList = new List<AssetListVM>();

                }
                assetList = dsResult.Data as List<AssetListVM>;
                // The total is kept so that LoadMoreData can tell when every matching asset has
                // been loaded.
                assetCount = dsResult.Total;

                if (dsResult.AppliedFilter.Any())
                {
                    ShowFilters(dsResult.AppliedFilter);
                }

                // With a search applied, the recycler stays visible even when it has no rows,
                // instead of the empty-state text being shown.
                if (assetList.Count > 0 || isSearchFilterApplied)
                {
                    recyclerView.Visibility = ViewStates.Visible;
                    txtEmpty.Visibility = ViewStates.Gone;
                    SetAssetList();
                }
                else
                {
                    recyclerView.Visibility = ViewStates.Gone;
                    txtEmpty.Visibility = ViewStates.Visible;
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                // The error dialog offers a retry that runs the whole refresh again.
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"),
                    retryEvent: async () =>
                    {
                        await RefreshList();
                    });
            }
        }

        private async Task SearchAssetOnServer(string searchQuery)
        {
            try
            {
                isSearchOnServer = false;

                // A new search takes the flag and stores the query in searchFilter. It then
                // replaces dataSourceRequest, which drops its page and every custom filter;
                // RefreshList adds the tree filters and the IsActive rule back. Otherwise only the
                // old search-flagged filter is removed, and the other filters stay.
                if (isSearchFilterApplied && searchQuery != string.Empty)
                {
                    isSearchFilterApplied = false;
                    searchFilter = searchQuery;
                    dataSourceRequest = new DataSourceRequest();
                }
                else
                {
                    var searchFilterObj = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
                    if (searchFilterObj != null)
                    {
                        dataSourceRequest.CustomFilters.Remove(searchFilterObj);
                    }
                }

                await RefreshList();
                // Cleared after the fetch so that later plain refreshes, such as applying a
                // filter, send no search text.
                searchFilter = string.Empty;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"),
                    retryEvent: async () =>
                    {
                        await SearchAssetOnServer(searchQuery);
                    });
            }
        }

        public async Task LoadMoreData()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                // Fetches another page only while fewer rows are loaded than the total. With a
                // total of 80, the list grows from 35 to 70 on page 2 and to 80 on page 3, after
                // which nothing more is requested.
                if (assetCount > assetList.Count)
                {
                    dataSourceRequest.Page += 1;
                    dataSourceRequest.PageSize = 35;
                    // Online, the search is already a filter in dataSourceRequest; offline it is
                    // passed again from the search box.
                    var dsResult = await assetInventoryService.FetchPagedAssets(dataSourceRequest, sortBy, sortOrder, Config.IS_OFFLINE ? searchView.Query.Trim() : "", false);
                    if (assetList == null)
                    {
                        assetList = new List<AssetListVM>();
                    }
                    var _assetList = dsResult.Data as List<AssetListVM>;
                    if (_assetList.Count > 0)
                    {
                        assetList.AddRange(_assetList);
                        // The adapter receives the whole grown list, so row positions keep
                        // matching assetList indices.
                        assetListAdapter.UpdateList(assetList);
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

        private void SetActiveFilter()
        {
            // A null or empty filter list is replaced with a new list, so the Add and Remove calls
            // below always have a list to work on.
            if (dataSourceRequest.CustomFilters == null || dataSourceRequest.CustomFilters.Count == 0)
            {
                dataSourceRequest.CustomFilters = new List<EntityFilter>();
            }
            // When isActive is true, the IsActive filter is removed. If several filters match,
            // only the last one found is removed; if none matches, Remove is given a new empty
            // filter and nothing is removed.
            if (isActive)
            {
                var _isActivefilter = new EntityFilter();
                foreach (var filter in dataSourceRequest.CustomFilters)
                {
                    if (filter.CustomFilters.Any(s => s.Property.Contains("IsActive")))
                    {
                        _isActivefilter = filter;
                    }
                }
                dataSourceRequest.CustomFilters.Remove(_isActivefilter);
            }
            else
            {
                // When isActive is false, one filter requiring IsActive to start with "True" is
                // added, but only if no filter on IsActive is present yet.
                var filterCount = dataSourceRequest.CustomFilters.Where(a => a.CustomFilters.Any(s => s.Property.Contains("IsActive"))).Count();

                if (filterCount == 0)
                {
                    var _isActivefilter = new EntityFilter { CustomFilters = { new EntityFilterItem { Operator = OperatorComparer.StartsWith, Property = new string[] { "IsActive" }, Value = "True" } } };

                    dataSourceRequest.CustomFilters.Add(_isActivefilter);
                }
            }
        }

        private void SetAssetList()
        {
            try
            {
                // A new adapter is built on every refresh from a copy of assetList. Its events are
                // wired up below, so handlers never attach to an old adapter.
                assetListAdapter = new AssetListAdapter(Activity, assetList.ToList(), isWOAssetAdd, isInspectionAssetAdd);
                recyclerView.SetAdapter(assetListAdapter);

                if (isWOAssetAdd)
                {
                    var assetTreeFragment = (AssetTreeFragment)Activity.SupportFragmentManager.FindFragmentByTag("AssetTreeFragment");

                    if (assetTreeFragment != null)
                    {
                        // In work-order attach mode, rows whose ids are already in the tree
                        // fragment's assetIds are disabled.
                        assetListAdapter.UpdateDisableItem(assetTreeFragment.assetIds);
                    }
                }
                assetListAdapter.ShowMoreClick += (object sender, int e) =>
                {
                    try
                    {
                        // Toggles the asset's id in the adapter's viewIds set and then redraws
                        // only that row.
                        if (assetListAdapter.viewIds.Contains(assetList[e].AssetID))
                        {
                            assetListAdapter.viewIds.Remove(assetList[e].AssetID);
                        }
                        else
                        {
                            assetListAdapter.viewIds.Add(assetList[e].AssetID);
                        }
                        assetListAdapter.NotifyItemChanged(e);
                    }
                    catch (Exception ex)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                assetListAdapter.ItemClick += (object sender, int e) =>
                {
                    // In attach mode, assets already listed in the tree fragment's assetIds cannot
                    // be picked. In inspection mode, every row is unselected first so that only
                    // one asset stays picked. ToggleAssetSelectCheck runs before IsSelected is
                    // flipped, and then the single row is redrawn.
                    if (isWOAssetAdd || isInspectionAssetAdd)
                    {
                        var assetTreeFragment = (AssetTreeFragment)Activity.SupportFragmentManager.FindFragmentByTag("AssetTreeFragment");
                        if (assetTreeFragment != null && !assetTreeFragment.assetIds.Contains(assetList[e].AssetID))
                        {
                            if (isInspectionAssetAdd)
                            {
                                foreach (var item in assetList)
                                {
                                    item.IsSelected = false;
                                }
                                assetListAdapter.UpdateList(assetList);
                            }
                            ToggleAssetSelectCheck(assetList[e]);

                            assetList[e].IsSelected = !assetList[e].IsSelected;

                            assetListAdapter.UpdateItem(assetList[e], e);
                        }
                    }
                    else
                    {
                        // Outside attach mode a tap opens the asset detail, but only when online;
                        // offline it shows a toast instead.
                        if (Config.IS_OFFLINE)
                        {
                            Toast.MakeText(Activity, QuarevikAMCaption.Get("AssetInventory", "MsgItemNotAvailable"), ToastLength.Short).Show();
                        }
                        else
                        {
                            AIDetailNavigation(e);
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

        public void ToggleAssetSelectCheck(AssetListVM asset)
        {
            try
            {
                // In work-order mode a tap toggles the asset's membership in the list. In
                // inspection mode the list is replaced by that single asset. In any other mode the
                // list does not change.
                if (isWOAssetAdd)
                {
                    if (selectedAssets.Contains(asset))
                    {
                        selectedAssets.Remove(asset);
                    }
                    else
                    {
                        selectedAssets.Add(asset);
                    }
                }
                else if (isInspectionAssetAdd)
                {
                    selectedAssets.Clear();
                    selectedAssets.Add(asset);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void AIDetailNavigation(int e)
        {
            try
            {
                Android.Support.V4.App.Fragment assetDetail;
                // Index -1 stands for the asset just returned by the add screen; any other value
                // is a position in assetList.
                if (e == -1)
                {
                    assetDetail = new AssetDetailFragment(newAsset.AssetID);
                }
                else
                {
                    assetDetail = new AssetDetailFragment(assetList[e].AssetID);
                }
                // The detail replaces the activity's frameLayout, and the transaction is pushed on
                // the back stack as "AssetListFragment", so Back returns to this list.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("AssetListFragment").Replace(Resource.Id.frameLayout, assetDetail, "AssetDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // One LinearLayoutManager is shared by the recycler and the scroll listener,
                    // so the listener can judge how close the last row is before it raises
                    // LoadMoreEvent.
                    recyclerView.HasFixedSize = true;

                    LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);

                    DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.recyclerview_divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);

                    WelveVo.Droid.AndroidHelper.RecyclerOnScroll onScrollListener = new WelveVo.Droid.AndroidHelper.RecyclerOnScroll(layoutManager);
                    onScrollListener.LoadMoreEvent += async (object sender, EventArgs e) =>
                    {
                        await LoadMoreData();
                    };
                    recyclerView.SetLayoutManager(layoutManager);
                    recyclerView.AddOnScrollListener(onScrollListener);
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetCollapsingToolbarTitle()
        {
            try
            {
                int scrollRange = -1;
                appBarLayout.OffsetChanged += (sender, args) =>
                {
                    // Vertical offset == 0 indicates appBar is fully expanded.
                    if (scrollRange == -1)
                    {
                        scrollRange = appBarLayout.TotalScrollRange;
                    }
                    int verticalOffset = Math.Abs(args.VerticalOffset);

                    int scrollRange2 = appBarLayout.TotalScrollRange;

                    // The search box is visible only at offset 0, when the bar is fully expanded.
                    // Invisible rather than Gone keeps its space in the layout while it is hidden.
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

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    // Opens the filter screen with the current sort and active setting. The result
                    // returns through OnActivityResultAsync with the default request code 0.
                    case Resource.Id.action_filter_tools:
                        Intent intent = new Intent(Activity, typeof(FilterActivity));
                        intent.PutExtra("module", "AssetInventory");
                        intent.PutExtra("sortBy", sortBy);
                        intent.PutExtra("sortOrder", sortOrder);
                        intent.PutExtra("isActive", isActive);
                        StartActivity(intent, OnActivityResultAsync);
                        // Returns false here instead of falling through to the base
                        // implementation.
                        return false;

                    // Each press builds a new GisFragment and then toggles between list and map.
                    // Nothing happens unless the map settings are available and the map is enabled
                    // for this module.
                    case Resource.Id.action_Map:
                        gisFragment = new GisFragment("AssetInventory");
                        if (gisFragment.CheckIfEsriSettingsAvailable() && IsMapEnabled("AssetInventory"))
                        {
                            AddAppBarLayoutParam();
                            // Note: we use recyclerview visibility to check map is visible or not
                            if (recyclerView.Visibility == ViewStates.Visible)
                            {
                                fab_add_asset.Visibility = ViewStates.Gone;
                                FontIcons.SetMenuIcon(Context, mapItem, Resource.String.md_assets, Resource.Color.actionbarIconsTint, 24);
                                frameLayout.Visibility = ViewStates.Visible;
                                recyclerView.Visibility = ViewStates.Gone;
                                filterItem.SetVisible(false);
                                // DisplayMap gives the map the assets loaded at this moment.
                                DisplayMap();
                            }
                            else
                            {
                                fab_add_asset.Visibility = (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD)) ? ViewStates.Visible : ViewStates.Gone;
                                FontIcons.SetMenuIcon(Context, mapItem, Resource.String.md_map, Resource.Color.actionbarIconsTint, 24);
                                frameLayout.Visibility = ViewStates.Gone;
                                recyclerView.Visibility = ViewStates.Visible;
                                filterItem.SetVisible(true);
                                // Clearing the box with submit false does not reload the list.
                                searchView.SetQuery("", false);
                                searchView.ClearFocus();
                            }
                        }
                        return false;
                    default:
                      break;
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
        /// Show fragment to display GIS map
        /// </summary>
        private void DisplayMap()
        {
            var spinner = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // Uses this fragment's own fragment manager to put the map into frameLayout.
                // Commit is asynchronous, so the spinner is dismissed before the map has actually
                // loaded.
                var transaction = FragmentManager.BeginTransaction();
                gisFragment.assetList = assetList;
                gisFragment.searchView = searchView;
                transaction.Replace(frameLayout.Id, gisFragment, "AIGisFragment");
                transaction.Commit();
                ProgressBarLoader.Dismiss(spinner);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(spinner);
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void AddAppBarLayoutParam()
        {
            /// Technique for hiding app bar layout during scrolling map - by adding params
            AppBarLayout.LayoutParams cLParams = (AppBarLayout.LayoutParams)collapsingToolbarLayout.LayoutParameters;
            CoordinatorLayout.LayoutParams appBarParams = (CoordinatorLayout.LayoutParams)appBarLayout.LayoutParameters;

            // With these flags the collapsing toolbar scrolls off until only its collapsed part is
            // left. Assigning the parameters back applies the new behavior.
            cLParams.ScrollFlags = AppBarLayout.LayoutParams.ScrollFlagScroll | AppBarLayout.LayoutParams.ScrollFlagExitUntilCollapsed;

            appBarParams.Behavior = new AppBarLayout.Behavior();

            appBarLayout.LayoutParameters = appBarParams;
        }

        private async void OnActivityResultAsync(int requestCode, int resultCode, Intent data)
        {
            try
            {

                // 210 is the request code used by the add-asset button.
                // A successful add does not run the filter-apply block below.
                if (requestCode == 210 && resultCode == (int)Result.Ok && data != null)
                {
                    newAsset = JsonConvert.DeserializeObject<AssetVM>(data.GetStringExtra("Assetmodel"));
                    AIDetailNavigation(-1);
                }
                else if (resultCode == (int)Result.Ok && data != null)
                {
                    // A confirmed filter result stores the new sort and active settings, then
                    // re-applies the shared static filter set through OnApplyTreeFilter.
                    sortBy = data.GetStringExtra("sortBy");
                    sortOrder = data.GetStringExtra("sortOrder");
                    isActive = data.GetBooleanExtra("isActive", false);
                    await OnApplyTreeFilter(QuarevikAMFilter.filters);
                }
                else if (resultCode == (int)Result.Canceled && data != null)
                {
                    // When the filter screen is cancelled, only the sort choice is kept and
                    // nothing is reloaded.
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

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                // Hides the menu items that belong to other screens, which share the same menu,
                // and keeps references to the filter and map items.
                menu.FindItem(Resource.Id.action_timesheet).SetVisible(false);
                menu.FindItem(Resource.Id.action_clock_in_out).SetVisible(false);
                menu.FindItem(Resource.Id.action_assesment_addtask_save).SetVisible(false);
                menu.FindItem(Resource.Id.action_clearall).SetVisible(false);
                filterItem = menu.FindItem(Resource.Id.action_filter_tools);
                mapItem = menu.FindItem(Resource.Id.action_Map);
                // In attach modes both map and filter are hidden. In other modes the map needs to
                // be online and have view permission, and the filter needs search permission.
                if (!isWOAssetAdd && !isInspectionAssetAdd)
                {
                    if (Config.IS_OFFLINE)
                    {
                        mapItem.SetVisible(false);
                    }
                    else
                    {
                        mapItem.SetVisible(QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW));
                    }
                    filterItem.SetVisible(QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_SEARCH));
                    FontIcons.SetMenuIcon(Context, filterItem, Resource.String.md_filter_tools, Resource.Color.actionbarIconsTint, 24);
                    FontIcons.SetMenuIcon(Context, mapItem, Resource.String.md_map, Resource.Color.actionbarIconsTint, 24);
                }
                else
                {
                    mapItem.SetVisible(false);
                    filterItem.SetVisible(false);
                }
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            try
            {
                /// For Querying the search when coming back from detail page
                if (searchView != null)
                {
                    // Setting the current text again with submit false does not run a search.
                    // Clearing focus keeps the keyboard closed when the screen comes back.
                    searchView.SetQuery(searchView.Query, false);
                    searchView.ClearFocus();
                }

            }
            catch (Exception ex)
            {
                /* ignore the exception */
            }
        }

    }
}
