/*
 * Shows one level of an asset category or class tree, lets the user walk down to child nodes or
 * back up, and keeps an asset filter in step with the path taken. ShowChildElements fetches a
 * node's children and, when there are any, makes that node the current parent. It also records the
 * node in dataSourceRequest.TreeFilters, and OnApplyClassCategoryFilter turns that list into
 * treeFilters. Row taps come in through the adapter's ItemClick; a childless node, or a tap on the
 * selected-asset bar, opens AssetListFragment with treeFilters. backTraceList lets the up arrow
 * step back, and SelectedFilterCount refreshes the count after each move.
 */
namespace WelveVo.Droid
{
    using Android.App;
    using Android.OS;
    using Android.Support.V4.Content;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using WelveVo.Droid.AndroidHelper;
    using WelveVo.Droid;
    using WelveVo.Helpers;
    using WelveVo.Helpers.Paging;
    using WelveVo.Models.Common;
    using WelveVo.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AssetChildTreeFragment : BaseListFragment
    {
        private Android.Support.V7.Widget.RecyclerView recyclerView;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private Android.Widget.TextView txtFiltername;
        private Android.Widget.TextView txtFilterCount;
        private Android.Widget.LinearLayout selectedAssetView;
        private AssetInventoryService assetInventoryService;
        private IList<TreeVM> items;
        /// <summary>
        /// Nodes from the starting parent down to the one shown now, in visit order. After each
        /// move the last entry is parentItem, and the up arrow goes to the entry before it.
        /// </summary>
        private IList<TreeVM> backTraceList = new List<TreeVM>();
        /// <summary>
        /// Node whose children are listed. It changes only when ShowChildElements finds children,
        /// so a leaf never becomes the parent.
        /// </summary>
        private TreeVM parentItem;
        private TreeVM selectedItem;
        /// <summary>
        /// Expected to be "Category" or "Class"; it picks the service call, the filter property and
        /// the row icon. Any other value loads no children and builds no filters.
        /// </summary>
        public string selectedTab;
        private AssetTreeAdapter adapter;
        private ProgressDialog progress;
        /// <summary>
        /// Set when a leaf opened the asset list, so that on return OnActivityCreated removes the
        /// leaf's entry from the filter path.
        /// </summary>
        private bool fromListView;
        /// <summary>
        /// Set when the last ShowChildElements call threw. It keeps a failed load from being taken
        /// for a leaf and opening the asset list.
        /// </summary>
        private bool loadFailed;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public AssetChildTreeFragment()
        {
            assetInventoryService = AssetInventoryService.Instance;
        }
        /// <summary>
        /// Starts the tree at _parentItem. The parent must be set before the view is created,
        /// because OnCreateView reads its text for the toolbar title.
        /// </summary>
        public AssetChildTreeFragment(string _selectedTab, TreeVM _parentItem) : this()
        {
            selectedTab = _selectedTab;
            parentItem = _parentItem;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed so that OnPrepareOptionsMenu is called for this fragment and can hide the
            // host's menu entries.
            base.HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var viewStack = inflater.Inflate(Resource.Layout.asset_child_tree_fragment, container, false);
            try
            {
                txtFiltername = viewStack.FindViewById<Android.Widget.TextView>(Resource.Id.txtFilterName);
                txtFilterCount = viewStack.FindViewById<TextView>(Resource.Id.txtFilterCount);
                selectedAssetView = viewStack.FindViewById<Android.Widget.LinearLayout>(Resource.Id.selectedAssetView);
                recyclerView = viewStack.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                toolbar = (Android.Support.V7.Widget.Toolbar)viewStack.FindViewById(Resource.Id.toolbar);
                toolbar.Title = parentItem.text;
                var activity = (Android.Support.V7.App.AppCompatActivity)Activity;
                activity.SetSupportActionBar(toolbar);
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetDisplayShowTitleEnabled(true);

                // Up arrow with at least two visited nodes: reload the children of the node before
                // the current one, then drop the current node from the path, from treeFilters and
                // from TreeFilters. With one node left, the host activity's ReplaceView takes over
                // instead.
                toolbar.NavigationClick += async (sender, e) =>
                {
                    if (backTraceList.Count > 1)
                    {
                        var preItem = backTraceList[backTraceList.Count - 2];
                        await ShowChildElements(preItem);
                        adapter.UpdateList(items.ToList());
                        adapter.isClass = selectedTab.Equals("Class");
                        toolbar.Title = preItem.text;
                        backTraceList.Remove(backTraceList[backTraceList.Count - 1]);
                        // treeFilters was just rebuilt from TreeFilters inside ShowChildElements,
                        // so both lists lose their final entry, which is the node being left.
                        // Example: path [Root, A, B] and TreeFilters [Root, A, B]; going up
                        // reloads A, which is already present, and both lists end as [Root, A].
                        treeFilters.Remove(treeFilters[treeFilters.Count - 1]);
                        dataSourceRequest.TreeFilters.RemoveAt(dataSourceRequest.TreeFilters.Count - 1);
                        await SelectedFilterCount();
                    }
                    else if (Activity is MainActivity)
                    {
                        ((MainActivity)Activity).ReplaceView();
                    }
                    else if (Activity is AttachAssetActivity)
                    {
                        ((AttachAssetActivity)Activity).ReplaceView();
                    }
                };
                // Opens the asset list filtered by the whole current path. The fragment goes on
                // the back stack, so pressing back returns to this tree.
                selectedAssetView.Click += (sender, e) =>
                {
                    try
                    {
                        var fragment = new AssetListFragment(treeFilters, "");
                        Activity.SupportFragmentManager.BeginTransaction()
                            .AddToBackStack(nameof(AssetChildTreeFragment))
                            .Replace(Resource.Id.asset_list_view_container, fragment, "AssetListFragment").Commit();
                    }
                    catch (Exception ex)
                    {
                        var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // Only the first creation adds the starting parent. When the view is rebuilt after
                // returning from the asset list, parentItem is already on the path.
                if (backTraceList != null && !backTraceList.Contains(parentItem))
                {
                    backTraceList.Add(parentItem);
                }
                SetRecyclerView();
            }
            catch (Exception ex)
            {
                string errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return viewStack;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // Coming back from the list opened for a leaf. The leaf was appended to
                // TreeFilters on the way in, so it is removed again, but at least one entry is
                // kept. Example: [Root, A, Leaf] becomes [Root, A].
                if (fromListView)
                {
                    if (dataSourceRequest.TreeFilters.Any() && dataSourceRequest.TreeFilters.Count > 1)
                    {
                        dataSourceRequest.TreeFilters.RemoveAt(dataSourceRequest.TreeFilters.Count - 1);
                    }
                    fromListView = false;
                }
                // Reloads parentItem's children, which also rebuilds treeFilters. With no children
                // no adapter is attached, and only the count label is refreshed.
                var isDataAvailable = await ShowChildElements(parentItem);
                if (isDataAvailable)
                {
                    SetData();
                }
                else
                    await SelectedFilterCount();
            }
            catch (Exception ex)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Hides the host's search, tree, refresh, action, facility, barcode and scan entries while
        /// the tree is shown.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.menu_search).SetVisible(false);
                menu.FindItem(Resource.Id.menu_class_tree).SetVisible(false);
                menu.FindItem(Resource.Id.menu_refresh).SetVisible(false);
                menu.FindItem(Resource.Id.menu_FAB).SetVisible(false);
                menu.FindItem(Resource.Id.menu_facility).SetVisible(false);
                menu.FindItem(Resource.Id.menu_create_barcode).SetVisible(false);
                menu.FindItem(Resource.Id.menu_scan).SetVisible(false);
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    recyclerView.HasFixedSize = true;
                    var layoutManager = new LinearLayoutManager(Activity);
                    // Vertical list with a custom divider between rows. This runs once for each
                    // created view, so each new recycler gets a single decoration.
                    var dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, (int)Android.Widget.Orientation.Vertical);
                    dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    recyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception ex)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Attaches an adapter built from a copy of items, then handles row taps. A tapped node
        /// with children becomes the new parent and is pushed onto the path. A tapped node without
        /// children opens the asset list, filtered by the path that now includes that node.
        /// </summary>
        private async void SetData()
        {
            try
            {
                adapter = new AssetTreeAdapter(Activity, items.ToList());
                adapter.isClass = selectedTab.Equals("Class");
                recyclerView.SetAdapter(adapter);
                await SelectedFilterCount();
                adapter.ItemClick += async (sender, e) =>
                {
                    try
                    {
                        // e is the tapped row's position. It matches the same index in items
                        // because the adapter is only ever handed copies of items.
                        var isDataAvailable = await ShowChildElements(items[e]);
                        if (isDataAvailable)
                        {
                            adapter.UpdateList(items.ToList());
                            adapter.isClass = selectedTab.Equals("Class");
                            toolbar.Title = parentItem.text;
                            // parentItem already refers to the tapped node here, since
                            // ShowChildElements replaced it.
                            backTraceList.Add(parentItem);
                            await SelectedFilterCount();
                        }
                        else if (!loadFailed)
                        {
                            var fragment = new AssetListFragment(treeFilters, "");
                            Activity.SupportFragmentManager.BeginTransaction()
                                .AddToBackStack(nameof(AssetChildTreeFragment))
                                .Replace(Resource.Id.asset_list_view_container, fragment, "AssetListFragment").Commit();
                            // Read by the next OnActivityCreated, after back returns here, to
                            // remove the leaf's entry.
                            fromListView = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
            }
            catch (Exception ex)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Fetches the asset count for the current parent and shows it beside the parent's name.
        /// The Category tab asks for the count under the type "Location", and every other tab under
        /// "Class". Errors close the progress dialog and show an alert rather than propagating.
        /// </summary>
        private async System.Threading.Tasks.Task SelectedFilterCount()
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                var type = selectedTab.Equals("Category") ? "Location" : "Class";
                var filterItemsCount = await assetInventoryService.GetAssetCount(type, parentItem.id);

                txtFiltername.Text = parentItem.text + " assets";
                txtFilterCount.Text = filterItemsCount.ToString();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Loads selectedItem's children for the current tab and returns true only when at least
        /// one exists; only then do items and parentItem change. In every case without an
        /// exception, selectedItem is recorded in TreeFilters and treeFilters is rebuilt, so a leaf
        /// enters the filter path too. On an exception, loadFailed is set and false is returned,
        /// which callers tell apart from a leaf.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ShowChildElements(TreeVM selectedItem)
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                // Cleared first, so that a later false result means no children rather than an
                // error.
                loadFailed = false;
                var isdata = false;
                switch (selectedTab)
                {
                    case "Category":
                        IList<TreeVM> items_ = await assetInventoryService.GetCategories(selectedItem.id);
                        if (items_ != null && items_.Count > 0)
                        {
                            items = items_;
                            parentItem = selectedItem;
                            isdata = true;
                        }
                        break;
                    case "Class":
                        List<TreeVM> classItems = await assetInventoryService.GetClasses(selectedItem.id);
                        if (classItems != null && classItems.Count > 0)
                        {
                            items = classItems;
                            parentItem = selectedItem;
                            isdata = true;
                        }
                        break;
                    default:
                        break;
                }
                // When selectedItem is not yet on the path (by TreeVM equality) and has a parent,
                // the newest entry sharing its ParentId, a sibling chosen earlier, is removed
                // before appending. Example: [Root, A] with A under Root; choosing sibling B gives
                // [Root, B]. A node without ParentId, or an empty list, is simply appended.
                if (!dataSourceRequest.TreeFilters.Contains(selectedItem))
                {
                    if (dataSourceRequest.TreeFilters.Any() && selectedItem.ParentId != null)
                    {
                        // Scans from the newest entry backward and removes at most one match.
                        for (int i = dataSourceRequest.TreeFilters.Count(); i > 0; i--)
                        {
                            var treeFilter = dataSourceRequest.TreeFilters[i - 1];
                            if (treeFilter.ParentId == selectedItem.ParentId)
                            {
                                dataSourceRequest.TreeFilters.RemoveAt(i - 1);
                                break;
                            }
                        }
                        dataSourceRequest.TreeFilters.Add(selectedItem);
                    }
                    else
                        dataSourceRequest.TreeFilters.Add(selectedItem);
                }
                // treeFilters is rebuilt from the updated path before the dialog closes.
                OnApplyClassCategoryFilter(selectedItem.id);
                ProgressBarLoader.Dismiss(progress);
                return isdata;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                loadFailed = true;
                return false;
            }
        }

        /// <summary>
        /// Replaces dataSourceRequest with a new request that carries only a copy of TreeFilters;
        /// other settings of the old request are not carried over. It then builds one "and" filter
        /// per path node, matching the node's id against CategoryID on the Category tab or ClassID
        /// on the Class tab. Example: path [Root(1), A(7)] on the Class tab yields two filters,
        /// ClassID 1 and ClassID 7. On any other tab treeFilters stays empty.
        /// </summary>
        public void OnApplyClassCategoryFilter(int id)
        {
            try
            {
                var dataSourceRequest_ = dataSourceRequest.TreeFilters.ToList();
                dataSourceRequest = new DataSourceRequest()
                {
                    TreeFilters = dataSourceRequest_
                };
                treeFilters = new List<WelveVo.Helpers.Filters.EntityFilter>();
                switch (selectedTab)
                {
                    case "Category":
                        foreach (var filterItem in dataSourceRequest.TreeFilters)
                        {
                            treeFilter = new WelveVo.Helpers.Filters.EntityFilter();
                            treeFilter.Logic = "and";
                            treeFilter.CustomFilters.Add(new EntityFilterItem()
                            {
                                Operator = OperatorComparer.BitFieldIncludesAny,
                                Property = new string[] { "CategoryID" },
                                Value = filterItem.id.ToString(),
                                FilterName = filterItem.text,
                                FilterType = "Tree Filter"
                            });
                            treeFilters.Add(treeFilter);
                        }
                        break;
                    case "Class":
                        foreach (var filterItem in dataSourceRequest.TreeFilters)
                        {
                            treeFilter = new WelveVo.Helpers.Filters.EntityFilter();
                            treeFilter.Logic = "and";
                            treeFilter.CustomFilters.Add(new EntityFilterItem()
                            {
                                Operator = OperatorComparer.BitFieldIncludesAny,
                                Property = new string[] { "ClassID" },
                                Value = filterItem.id.ToString(),
                                FilterName = filterItem.text,
                                FilterType = "Tree Filter"
                            });
                            treeFilters.Add(treeFilter);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
