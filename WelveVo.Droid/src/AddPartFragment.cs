/*
 * Shows a pageable, searchable list of part details for one work order and passes the parts the
 * user ticks to the hosting activity. Fragment arguments supply the department, the work order id
 * and a JSON list of asset ids. OnActivityCreated runs the first RefreshList, which fetches page 1
 * through WarehouseInventoryService using the shared dataSourceRequest, the sort fields and the
 * search text. Search submission, the filter screen (request code 201) and scrolling each change
 * dataSourceRequest and then call RefreshList or LoadMoreData. Ticked parts are kept in
 * selectedParts apart from the displayed rows, so a refetch keeps them and copies their state back
 * onto matching rows by PartsDetailID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Chip;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Members used here but not declared in this class, such as dataSourceRequest, sortBy,
    /// sortOrder, assetIds, filters, searchFilters, AddFilter and OnApplyTreeFilter, come from
    /// BaseListFragment.
    /// </summary>
    public class AddPartFragment : BaseListFragment
    {
        private HorizontalScrollView horizontalScrollView;
        private ChipGroup chipGroup;
        /// <summary>
        /// Set in OnAttach from the host activity; the Done button reports the selection through
        /// it.
        /// </summary>
        IPartListener partListener;
        TextView Btn_Done;
        /// <summary>
        /// UpdateSearchView sets this to true, and SearchPartOnServer clears it once it has added
        /// the search filter.
        /// </summary>
        public bool isSearchFilterApplied;
		/// <summary>
		/// Rows currently bound to the adapter. RefreshList replaces the list and LoadMoreData
		/// appends to it; adapter positions index into it.
		/// </summary>
		private List<PartDetailVM> partDetails = new List<PartDetailVM>();
        WarehouseInventoryService partService;

        AddPartListAdapter addPartListAdapter;
        Android.Support.V7.Widget.SearchView searchView;

		AppCompatActivity activity;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private TextView emptyView;
        private ProgressBar progressBar;
        private RecyclerView recyclerView;
        private LinearLayoutManager mLayoutManager;
        /// <summary>
        /// Parts the user has ticked, matched by PartsDetailID. Because these are separate entries,
        /// a refetch that replaces partDetails keeps them.
        /// </summary>
        private List<PartDetailVM> selectedParts = new List<PartDetailVM>();
        private int deptID;
        /// <summary>
        /// Holds the query only while the search-triggered RefreshList runs. SearchPartOnServer
        /// resets it to empty afterwards.
        /// </summary>
        public string searchFilter = string.Empty;
        private int woID;
        WorkOrderService workOrderService;
        /// <summary>
        /// Returned by the filter screen and sent back to it on the next open. When it is true,
        /// RefreshList and LoadMoreData pass the asset ids to the fetch.
        /// </summary>
        private bool isPartsAttached;
        private bool isDeptFilter;
        public AddPartFragment()
        {
            partService = WarehouseInventoryService.Instance;
            workOrderService = WorkOrderService.Instance;
			// The offline store uses a flat property name, while the online query goes through the
			// Part navigation. The search filter items follow the same rule.
			sortBy = Config.IS_OFFLINE ? "PartName" : "Part.PartName";
			sortOrder = "asc";
        }

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			try
			{
                // The host activity must implement IPartListener.
                partListener = (IPartListener)context;
			}
			catch (Java.Lang.ClassCastException e)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(e);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		
        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view= inflater.Inflate(Resource.Layout.fragment_add_parts, container, false);
            try
            {
                Bundle arguments = Arguments;
                deptID = arguments.GetInt("deptID", 0);
                woID = arguments.GetInt("WOID", 0);
                // The assetIds argument must hold a JSON array of integers, because the filter
                // button calls Any on the result and the fetches call ToArray on it.
                assetIds = JsonConvert.DeserializeObject<List<int>>(arguments.GetString("assetIds"));
                Btn_Done = view.FindViewById<TextView>(Resource.Id.btn_done);
                Btn_Done.Click += (sender, e) =>
                {
                    // Tapping Done with nothing ticked does nothing.
                    if (selectedParts.Count > 0)
                        partListener.SelectedParts(selectedParts);
                };
                chipGroup = view.FindViewById<ChipGroup>(Resource.Id.chipGroup);
                horizontalScrollView = view.FindViewById<HorizontalScrollView>(Resource.Id.searchChipsHolder);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.marqueeAppBar);
                emptyView = view.FindViewById<TextView>(Resource.Id.tVEmptyView);
                emptyView.Text = QuarevikAMCaption.Get("Common", "MsgNoItemsAvailable");
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_total);
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rVPartsList);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                var toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar);
                toolbar.Title = string.Empty;

				activity = (AppCompatActivity)Activity;
				activity.SetSupportActionBar(toolbar);

				if (activity.SupportActionBar != null)
				{
					activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
				}

                // Up navigation finishes the whole host activity instead of just leaving this
                // fragment.
                toolbar.NavigationClick += (sender, e) =>
                {
                    activity.Finish();
                };
                TextView filterLabel = view.FindViewById<TextView>(Resource.Id.tVFilter);
                FontIcons.SetDrawableLeftIcon(Activity, filterLabel, Resource.String.Icon_WO_filter, Resource.Color.primary_text, 20, "quarevik.ttf");
                filterLabel.Click += async (sender, e) =>
				{
					// The filter screen receives the current sort, the department and both flags.
					// Request code 201 is the one OnActivityResult checks for.
					var intent = new Intent(Activity, typeof(FilterActivity));
					intent.PutExtra("module", "AddParts");
                    intent.PutExtra("sortBy", sortBy);
                    intent.PutExtra("sortOrder", sortOrder);
                    intent.PutExtra("deptID", deptID);
                    intent.PutExtra("isPartsAttached", isPartsAttached);
                    // Only whether any asset id exists is sent, not the ids themselves.
                    intent.PutExtra("anyAssetIds", assetIds.Any());
                    intent.PutExtra("isDeptFilter", isDeptFilter);
                    
                    StartActivityForResult(intent, 201);
                };
                CustomColor.SetToolbarBgColor(Activity, Resource.Color.primary, toolbar);
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = QuarevikAMCaption.Get("Common", "TitleAddParts");
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.collapsingToolbarTextAppearance);
                searchView = view.FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.svMain);
                // The search view is expanded so the field shows without a tap, then left
                // unfocused.
                searchView.DispatchSetActivated(true);
				searchView.OnActionViewExpanded();
                searchView.ClearFocus();
				
				searchView.QueryHint = QuarevikAMCaption.Get("WarehouseInventory", "LblSearchParts");
                searchView.QueryTextSubmit += async (s, e) =>
				{
                    // An empty submit is ignored. Spaces are stripped before searching, so "oil
                    // filter" is searched as "oilfilter".
                    if (e.Query != "")
                    {
                        await UpdateSearchView(e.Query.Replace(" ", String.Empty), inflater);
                    }
				};
                var searchCloseBtn = (ImageView)searchView.FindViewById(Resource.Id.search_close_btn);
                searchCloseBtn.Click += (sender,e)=>
                {
                    // Passing false clears the text without submitting. No refetch happens, so the
                    // list and the search entry in dataSourceRequest stay as they were until the
                    // next search or reset.
                    searchView.SetQuery(string.Empty, false);
                };
                SetCollapsingToolbarTitle();
                CustomColor.SetToolbarBgColor(activity, Resource.Color.primary, toolbar);
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
			return view;
        }

        public async override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {                
                await RefreshList();
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

		/// <summary>
		/// Raises the flag that SearchPartOnServer requires, runs the search, then drops focus from
		/// the search view.
		/// </summary>
		private async Task UpdateSearchView(string searchText, LayoutInflater inflater)
		{
			try
			{               
                isSearchFilterApplied = true;
                await SearchPartOnServer(searchText);
                searchView.ClearFocus();
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
        }

		private async Task SearchPartOnServer(string searchQuery)
		{
			try
			{
				// Any earlier search entry is removed first, so each search replaces the previous
				// one instead of stacking with it.
				RemoveSearchFilter();
				isSearchOnServer = false;

                if (isSearchFilterApplied && searchQuery != string.Empty)
                {
                    isSearchFilterApplied = false;
                    searchFilter = searchQuery;
                    // A single OR group matches parts whose name or part number contains the
                    // query. IsSearchFilter marks the group so that RemoveSearchFilter and
                    // ResetSearchFilter can find it later.
                    dataSourceRequest.CustomFilters.Add(new EntityFilter()
                    {
                        IsSearchFilter = true,
                        Logic = "OR",
                        CustomFilters = new List<EntityFilterItem>()
                        {
                            new EntityFilterItem()
                            {
                                Property = Config.IS_OFFLINE ? new[] { "PartName" } : new[] { "Part", "PartName" },
                        Operator = OperatorComparer.Contains,
                        Value = searchQuery
                            },
                            new EntityFilterItem()
                            {
                                Property =  Config.IS_OFFLINE ? new[] { "PartNumber" } : new[] { "Part", "PartNumber" },
                        Operator = OperatorComparer.Contains,
                        Value = searchQuery
                            }
                        }
                    });
                }
                // The search group stays in dataSourceRequest after this refresh, so later
                // refreshes and page loads keep it.
                await RefreshList();
                searchFilter = string.Empty;
            }
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		
		/// <summary>
		/// Remove search filter from dataSourceRequest
		/// </summary>
		private void RemoveSearchFilter()
		{
			try
			{
                // Only the first marked group is removed. SearchPartOnServer always removes the
                // old group before adding a new one, so at most one exists through that path.
                var searchFilter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter == true);
                if (searchFilter != null)
                {
                    dataSourceRequest.CustomFilters.Remove(searchFilter);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetCollapsingToolbarTitle()
        {
            var scrollRange = -1;
            // The search view shows only while the app bar is fully expanded (offset 0). Any
            // collapse hides it, and Invisible keeps its layout space.
            appBarLayout.OffsetChanged += (sender, args) =>
            {
                if (scrollRange == -1)
                {
                    scrollRange = appBarLayout.TotalScrollRange;
                }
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
		
		public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			try
			{
				// On OK the new sort and flags are stored, then the filter set held in the static
				// QuarevikAMFilter.filters is applied through OnApplyTreeFilter.
				if (requestCode == 201 && resultCode == (int)Result.Ok)
				{
                    this.sortBy = data.GetStringExtra("sortBy");
                    this.sortOrder = data.GetStringExtra("sortOrder");
                    isPartsAttached = data.GetBooleanExtra("isPartsAttached",false);
                    isDeptFilter = data.GetBooleanExtra("isDeptFilter", false);
                    await OnApplyTreeFilter(QuarevikAMFilter.filters);
				}
                else if(resultCode == (int)Result.Canceled && data!=null)
                {
                    this.sortBy = data.GetStringExtra("sortBy");
                    this.sortOrder = data.GetStringExtra("sortOrder");
                }
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}

		//  Adding filter by default to avoid inactive filter
		private void SetActiveFilter()
		{
			try
			{
				// A null or empty filter list is replaced with a new list so the code below can
				// add to it.
				if ((dataSourceRequest.CustomFilters == null) || (dataSourceRequest.CustomFilters.Count == 0))
				{
					this.dataSourceRequest.CustomFilters = new List<EntityFilter>();
				}
                // Property is a string array, so Contains tests for an element equal to
                // "IsActive". An item with Property { "IsActive" } counts; one with { "PartName" }
                // does not.
                var anyActiveFilter = dataSourceRequest.CustomFilters.Where(a => a.CustomFilters.Any(s=>s.Property.Contains("IsActive"))).Count();
                if (anyActiveFilter == 0)
                {
                    // When no group filters on IsActive, a group requiring IsActive equal to
                    // "True" is added. Any error is swallowed so a refresh can still proceed.
                    var activeFilter = new EntityFilter { Logic = "and" };
                    activeFilter.CustomFilters.Add(new EntityFilterItem
                    {
                        Operator = OperatorComparer.Equals,
                        Property = new string[] { "IsActive" },
                        Value = "True"
                    });
                    dataSourceRequest.CustomFilters.Add(activeFilter);
                }
            }
            catch (Exception)
			{
                
			}
		}

        public async override Task RefreshList()
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                SetActiveFilter();
                // Every refresh restarts at page 1 with pages of 35, the size LoadMoreData checks.
                dataSourceRequest.Page = 1;
                dataSourceRequest.PageSize = 35;
                // Asset ids are sent only when the filter screen returned isPartsAttached as true;
                // otherwise null is passed.
                var partsDetails = await partService.FetchPagedPartDetails(dataSourceRequest, sortBy, sortOrder, searchFilter, woID,"WorkOrder",isPartsAttached? assetIds.ToArray():null);
                if (this.partDetails == null)
                {
                    this.partDetails = new List<PartDetailVM>();
                }
                // The list is replaced by the page-1 rows, so the null check above does not affect
                // the result.
                this.partDetails = partsDetails.Data as List<PartDetailVM>;
                // Ticks are copied back onto the new rows. For example, if part 7 was ticked on an
                // earlier page and reappears, its new row shows as selected. Ticked parts not in
                // this page remain in selectedParts.
                foreach (var item in selectedParts)
                {
                    if (partDetails.Any(t=> t.PartsDetailID == item.PartsDetailID))
                    {
                        partDetails.Where(t => t.PartsDetailID == item.PartsDetailID).FirstOrDefault().IsSelected = item.IsSelected;
                    }
                }
                // Filter chips come from the filters the service reports as applied. With none,
                // the chip strip is hidden.
                if (partsDetails.AppliedFilter.Any())
                {
                    this.ShowFilters(partsDetails.AppliedFilter);
                }
                else
                {
                    horizontalScrollView.Visibility = ViewStates.Gone;
                }
                // The adapter, decoration and scroll listener are created only on the first
                // refresh. Later refreshes just swap the adapter's data.
                if (recyclerView.GetAdapter() == null)
                {
                    SetPartList();
                }
                else
                {
                    this.addPartListAdapter.UpdateList(partDetails);
                }
                // The empty message and the list are shown alternately, depending on whether any
                // row came back.
                emptyView.Visibility = partDetails.Any() ? ViewStates.Gone : ViewStates.Visible;
                recyclerView.Visibility = partDetails.Any() ? ViewStates.Visible : ViewStates.Gone;
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                // Hides the spinner on failure, since the success path that would hide it was
                // skipped.
                progressBar.Visibility = ViewStates.Gone;
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ShowFilters(Dictionary<string, Dictionary<string, string>> selectedFilters)
        {
            try
            {
                chipGroup.RemoveAllViews();
                chipGroup.Visibility = ViewStates.Visible;
                horizontalScrollView.Visibility = ViewStates.Visible;
                // Keys for the default IsActive group, the department and the name and number
                // search are never shown as chips.
                var ignoreList = new string[] { "IsActive", "Part.DepartmentID", "PartNumber", "PartName", "Part" };
                foreach (var item in selectedFilters)
                {
                    if (ignoreList.Contains(item.Key))
                    {
                        continue;
                    }
                    // Each filter gets one chip for its key and one chip per value. For example, a
                    // key with two values yields three chips.
                    chipGroup.AddView(AddFilter(Activity, item.Key, item.Key, this));
                    foreach (var subItem in item.Value)
                    {
                        chipGroup.AddView(AddFilter(Activity, subItem.Value, item.Key, this));
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        private void SetPartList()
        {
            try
            {
                recyclerView.HasFixedSize = true;
                // Runs once from RefreshList, when the list has no adapter yet.
                mLayoutManager = new LinearLayoutManager(Activity);
                recyclerView.SetLayoutManager(mLayoutManager);
                DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.default_divider));
                recyclerView.AddItemDecoration(dividerItemDecoration);
                addPartListAdapter = new AddPartListAdapter(Activity, partDetails);
                recyclerView.SetAdapter(addPartListAdapter);
                addPartListAdapter.TxtChecked += (sender, e) =>
                {
                    // e is the tapped adapter position in partDetails. The row's tick is flipped.
                    var selectedPart = partDetails.ElementAt(e);
                    selectedPart.IsSelected = !selectedPart.IsSelected;
                    partDetails.Where(t => t.PartsDetailID == selectedPart.PartsDetailID).FirstOrDefault().IsSelected = selectedPart.IsSelected;
                    // Selection is keyed by PartsDetailID. A part already present is unticked by
                    // removing it; otherwise the result of Clone is stored instead of the row
                    // itself.
                    var index =selectedParts.FindIndex(t => t.PartsDetailID== selectedPart.PartsDetailID);
                    if (index > -1)
                    {
                        selectedParts.RemoveAt(index);
                        addPartListAdapter.viewIds.Remove(index);
                    }
                    else
                    {
                        selectedParts.Add(selectedPart.Clone());
                        addPartListAdapter.viewIds.Add(index);
                    }
                    // Only the tapped row is redrawn.
                    addPartListAdapter.NotifyItemChanged(e);
                };
                // The scroll listener raises LoadMoreEvent, and each event tries to append the
                // next page.
                RecyclerOnScroll RecyclerViewOnScrollListener = new RecyclerOnScroll(mLayoutManager);
                RecyclerViewOnScrollListener.LoadMoreEvent += async (object sender, EventArgs e) => {
                    await LoadMoreData();
                };
                recyclerView.AddOnScrollListener(RecyclerViewOnScrollListener);
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Clears the query text, all chips and the search flag. It does not change
        /// dataSourceRequest or refetch the list.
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
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

		/// <summary>
		/// Drops the marked search group, the stored text, searchFilters and the query, without
		/// refetching. The next RefreshList then runs unfiltered by search.
		/// </summary>
		public void ResetSearchFilter()
		{
            var searchFilter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter == true);
            if (searchFilter != null)
            {
                dataSourceRequest.CustomFilters.Remove(searchFilter);
            }
            this.searchFilter = string.Empty;
            searchFilters.Clear();
            searchView.SetQuery("", false);
        }

        /// <summary>
        /// Clears every filter, including the IsActive group. SetActiveFilter adds that group back
        /// on the next RefreshList.
        /// </summary>
        private void ResetFilter()
        {
            filters.Clear();
            dataSourceRequest.CustomFilters.Clear();
        }

        public async Task LoadMoreData()
        {
            try
            {
                // Another page is requested only while the list holds a non-zero multiple of 35
                // parts. Any other count, including a short first page, stops further loading.
                // Each load bumps Page by one and appends the rows rather than replacing them.
                if (partDetails.Count > 0 && partDetails.Count % 35 == 0)
                {
                    progressBar.Visibility = ViewStates.Visible;
                    // For example, after a refresh with 35 rows, Page becomes 2. At 70 rows it
                    // becomes 3. If page 3 returns 12 rows, the count reaches 82 and loading
                    // stops.
                    dataSourceRequest.Page += 1;
                    dataSourceRequest.PageSize = 35;
                    var parts = await partService.FetchPagedPartDetails(dataSourceRequest, sortBy, sortOrder, searchFilter, woID, "WorkOrder", isPartsAttached ? assetIds.ToArray() : null);
                    // New rows are appended after the existing ones, so adapter positions of
                    // earlier rows stay valid.
                    this.partDetails.AddRange(parts.Data as List<PartDetailVM>);
                    if (this.partDetails.Count > 0)
                    {
                        this.addPartListAdapter.UpdateList(partDetails);
                    }
                    progressBar.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

    }
}
