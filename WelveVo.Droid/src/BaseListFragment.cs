/*
 * Keeps the filter, sort and search state shared by the app's list screens and turns it into the
 * data source request that a refresh uses. Callers fill filters, treeFilters or searchFilters and
 * then call SetDatasourceRequest, which merges them into dataSourceRequest.CustomFilters and, if
 * asked, calls the RefreshList hook that subclasses override. Each active filter is shown as a
 * chip from AddFilter whose content description carries a dash-separated identifier. Tapping a
 * chip's close icon goes through CloseIconListener to the owning fragment's OnRemoveFilter, which
 * parses that identifier to take matching items out of the request. Tree filters are kept as an
 * ordered list in the request and are cut back from a matching entry onward.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Chip;
using Android.Support.V4.App;
using Android.Views;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static WelveVo.Helpers.QuarevikAMCaption;
using static WelveVo.Helpers.QuarevikAMExceptionHelper;

namespace WelveVo.Droid
{
    /// <summary>
    /// Base fragment for list screens; the empty virtual Refresh and map methods are hooks that
    /// derived list fragments override.
    /// </summary>
    public class BaseListFragment : Fragment
    {
        #region Properties
        /// <summary>
        /// Set from LookupService.Instance in the constructor and used for map option lookups.
        /// </summary>
        public LookupService lookupService;
        /// <summary>
        /// Page sizes for each kind of list, grouped as constants so derived screens can share
        /// them.
        /// </summary>
        public class ListPageSize
        {
            public const int Default_SR_List_Size = 35;
            public const int DEFAULT_WO_LIST_SIZE = 35;
            public const int Default_Part_List_Size = 25;
            public const int Default_CA_List_Size = 35;
            public const int Default_Ins_List_Size = 35;
            public const int Default_Asset_List_Size = 35;
            public const int Default_Closed_List_Size = 100;
        }
        public bool isWOAssetAdd = false;//isWOAssetAdd
        public bool isInspectionAssetAdd = false;//isInspectionAssetAdd
        public List<int> assetIds = new List<int>();
        public string[] sortOptions;
        public string[] filterOptions;
        public string[] searchFilterOptions;
        public string sortOrder = "asc";
        public string sortBy = "";
        public string filterBy = "";
        /// <summary>
        /// Working list of filters that SetDatasourceRequest copies into the request;
        /// OnRemoveFilter rebuilds it from the request's non-empty groups.
        /// </summary>
        public List<EntityFilter> filters = new List<EntityFilter>();
        /// <summary>
        /// Search criteria that SetDatasourceRequest wraps into one "or" group, so a row matching
        /// any one item passes.
        /// </summary>
        public List<EntityFilterItem> searchFilters = new List<EntityFilterItem>();
        public EntityFilter treeFilter = new EntityFilter();
        /// <summary>
        /// Tree selections that SetDatasourceRequest appends to filters when the request is built.
        /// </summary>
        public List<EntityFilter> treeFilters = new List<EntityFilter>();
        /// <summary>
        /// The request that list refreshes read; OnResetFilter replaces it with a new instance.
        /// </summary>
        public DataSourceRequest dataSourceRequest = new DataSourceRequest();
        public string searchFilter = string.Empty;
        /// <summary>
        /// Set by SetDatasourceRequest to true only when the built request has at least one custom
        /// filter.
        /// </summary>
        public bool isSearchOnServer = false;
        public bool fromHotSpotAddNew = false;
        public bool fromHotSpotScanner = false;
        public bool ShowNearByFilterApplied = false;
        public bool isActive = false;
        public bool isSearchFilterApplied = false;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Also replaces the static QuarevikAMFilter.filters list, so creating any list fragment
        /// clears the filters held there.
        /// </summary>
        public BaseListFragment()
        {
            lookupService = LookupService.Instance;
            QuarevikAMFilter.filters = new List<EntityFilter>();
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// True only when MapPreferences reports exactly 1 for the module; any other value means
        /// the map is off.
        /// </summary>
        public bool IsMapEnabled(string moduleName)
        {
            if (MapPreferences.IsMapEnabled(moduleName) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// With no option name the default "true" is kept and the result is true; otherwise only an
        /// exact lowercase "true" from the lookup counts as enabled.
        /// </summary>
        public bool CheckIfEsriMapEnabled(string optionName = null)
        {
            string enabled = "true";
            if (optionName != null)
            {
                enabled = lookupService.GetMapOption(optionName);
            }
            if (enabled == "true")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Both the module's map preference and its view option must be on. A module not listed
        /// below leaves names null, so CheckIfEsriMapEnabled returns true and only IsMapEnabled
        /// decides.
        /// </summary>
        public bool IsMapViewEnabled(string modulename)
        {
            string names = null;
            switch (modulename)
            {
                case "ServiceRequest":
                    names = "ViewGISMapInSR";
                    break;
                case "WorkOrder":
                    names = "ViewGISMapInWO";
                    break;
                case "Inspection":
                    names = "ViewGISMapInIns";
                    break;
                case "ConditionAssessment":
                    names = "ViewGISMapInCA";
                    break;
            }
            if (IsMapEnabled(modulename) && CheckIfEsriMapEnabled(names))
                return true;
            else
                return false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        /// <summary>
        /// Default does nothing and finishes at once; SetDatasourceRequest and OnRemoveFilter await
        /// it, so subclasses put their reload here.
        /// </summary>
        public async virtual Task RefreshList()
        {
            await Task.Delay(0);
        }

        public async virtual Task RefreshTree()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// The tree argument is the deepest remaining tree entry, or null when none is left, as
        /// passed by OnRemoveTreeFilter.
        /// </summary>
        public async virtual Task RefreshListAndTree(TreeVM tree = null)
        {
            await Task.Delay(0);
        }

        public virtual void RefreshSearchView()
        { }

        public async virtual Task ApplySortFilter()
        {
            await Task.Delay(0);
        }

        public virtual void OnSortBySelected(string selectedFilter)
        {
        }

        public virtual void OnMapItemSelect(int id)
        {
        }

        public virtual void ResizeMapContainer(bool resize)
        {
        }

        public virtual async Task OnReloadListFromMap(Models.AssetInventory.AssetMasterVM assetMaster)
        {
            await Task.Delay(0);
        }

        public virtual void ToggleAssetSelectCheck(Models.AssetInventory.AssetListVM asset)
        {
        }

        /// <summary>
        /// Lets the subclass apply its sort first, then rebuilds the request and reloads; any error
        /// is shown in an alert instead of being thrown.
        /// </summary>
        public async Task OnApplySort()
        {
            try
            {
                await this.ApplySortFilter();
                await this.SetDatasourceRequest(true);
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        public async Task OnApplyTreeFilter(List<EntityFilter> listFilters)
        {
            try
            {
                // Replaces rather than extends the working list; null or empty input leaves it
                // empty before the request is rebuilt.
                filters = new List<EntityFilter>();
                if (listFilters != null && listFilters.Count > 0)
                    filters.AddRange(listFilters);
                await this.SetDatasourceRequest(true);
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        public async Task SetDatasourceRequest(bool reloadList = true)
        {
            try
            {
                // Adds to filters in place rather than to a copy, so tree and search entries
                // become part of the working list too.
                if (treeFilters != null && treeFilters.Count > 0)
                    filters.AddRange(treeFilters);
                // All search items go into one group with "or" logic. Example: filters empty, two
                // tree filters and three search items give filters of three entries, the third
                // holding the three items.
                if (searchFilters != null && searchFilters.Count > 0)
                    filters.Add(new EntityFilter { Logic = "or", CustomFilters = searchFilters });

                if (filters != null && filters.Count > 0)
                {
                    // A new list each time, so entries left in the request from an earlier build
                    // are dropped rather than merged.
                    dataSourceRequest.CustomFilters = new List<EntityFilter>();
                    foreach (EntityFilter filter in filters)
                    {
                        dataSourceRequest.CustomFilters.Add(filter);
                    }
                }
                else if (filters == null || filters.Count == 0)
                {
                    // An empty list rather than null, so the Count check below and
                    // OnRemoveFilter's loops can read it safely.
                    dataSourceRequest.CustomFilters = new List<EntityFilter>();
                }

                isSearchOnServer = false;
                if (dataSourceRequest.CustomFilters.Count != 0)
                {
                    isSearchOnServer = true;
                }
                if (reloadList)
                    await RefreshList();
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Clears only the pending tree and search selections; filters and the built request keep
        /// their current content.
        /// </summary>
        public void DismissPopUp()
        {
            try
            {
                treeFilters = new List<EntityFilter>();
                searchFilters = new List<EntityFilterItem>();
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        public async Task OnResetFilter(bool reloadList = true)
        {
            try
            {
                // Everything is cleared before SetDatasourceRequest runs, so the new request ends
                // up with an empty CustomFilters list and isSearchOnServer false.
                filters = new List<EntityFilter>();
                searchFilters = new List<EntityFilterItem>();
                treeFilters = new List<EntityFilter>();
                dataSourceRequest = new DataSourceRequest();
                await SetDatasourceRequest(reloadList);
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Resets through OnResetFilter, then sets filters to a new empty list once more after that
        /// call finishes.
        /// </summary>
        public async Task OnReset(bool reloadList = true)
        {
            try
            {
                await OnResetFilter(reloadList);
                filters = new List<EntityFilter>();
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.Activity, message, Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The identifier stored in ContentDescription is what CloseIconListener hands to
        /// OnRemoveFilter when the close icon is tapped, so it must follow the dash-separated form
        /// that method parses.
        /// </summary>
        public static Chip AddFilter(Android.Content.Context context, string value, string identifier, Android.Support.V4.App.Fragment fragment)
        {
            Chip chip = null;
            chip = new Chip(context);
            chip.Text = value;
            chip.ContentDescription = identifier;
            chip.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White));
            chip.Checkable = false;
            chip.Clickable = false;
            chip.CloseIconVisible = true;
            chip.CloseIcon = context.GetDrawable(Resource.Drawable.close);
            chip.CloseIconTint = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White);
            chip.SetChipBackgroundColorResource(Resource.Color.chieprovalcolor);
            chip.SetOnCloseIconClickListener(new CloseIconListener(fragment));
            return chip;
        }

        public async Task OnRemoveFilter(string filterName)
        {
            // The first part is the filter type. With more than one part, part 2 is matched
            // against Value and part 3 against FilterName, so such identifiers need at least three
            // parts.
            string[] filterIdentifier = filterName.Split('-');
            string filterType = filterIdentifier[0];
            foreach (EntityFilter item in dataSourceRequest.CustomFilters)
            {
                //Get the existing filter items from request
                var existingFilters = item.CustomFilters.Where(r => r.FilterType == filterType).ToList();
                // A bare type such as "Type" removes every item of that type from each group.
                if (filterIdentifier.Count() == 1)
                {
                    for (var iCount = existingFilters.Count(); iCount > 0; iCount--)
                    {
                        item.CustomFilters.Remove(existingFilters.ElementAt(iCount - 1));
                    }
                }
                else
                {
                    // With a form such as "Type-5-Name", the scan runs from the end and removes
                    // only the last item with value "5" and name "Name" in each group.
                    for (var iCount = existingFilters.Count(); iCount > 0; iCount--)
                    {
                        //Remove the existing item which has same filtervalue
                        if (existingFilters[iCount - 1].FilterName == filterIdentifier[2] && existingFilters[iCount - 1].Value == filterIdentifier[1])
                        {
                            item.CustomFilters.Remove(existingFilters.ElementAt(iCount - 1));
                            break;
                        }
                    }
                }
            }

            // Lazy query over every item in every group; Any is true if at least one item is left
            // anywhere.
            var filterCount = dataSourceRequest.CustomFilters.SelectMany(s => s.CustomFilters);
            if (filterCount.Any())
            {
                //Remove the filter item from request if there is no request item
                dataSourceRequest.CustomFilters = dataSourceRequest.CustomFilters.Where(s => s.CustomFilters.Count > 0).ToList();
            }
            else
            {
                dataSourceRequest.CustomFilters = new List<EntityFilter>();
            }

            // Rebuilds the working list from the request so a later SetDatasourceRequest starts
            // from what is left after removal.
            filters = dataSourceRequest.CustomFilters
                .Where(s => s.CustomFilters.Count > 0)
                .ToList();
            await RefreshList();
        }

        public async Task OnRemoveTreeFilter(string filterName, string filterData = null)
        {
            // Split always returns at least one part, so the block below always runs.
            string[] filterIdentifier = filterName.Split('-');
            if (filterIdentifier.Count() >= 1)
            {
                if (filterIdentifier.Count() > 1)
                {
                    // Finds the last entry whose id matches part 2 and whose Name matches part 3,
                    // then removes it and every entry after it. Example: with [A, B, C, D] and a
                    // match on B, j runs 4, 3, 2 and removes D, C and B, leaving [A].
                    for (var iCount = dataSourceRequest.TreeFilters.Count(); iCount > 0; iCount--)
                    {
                        //Remove the existing item which has same filtervalue
                        if (dataSourceRequest.TreeFilters[iCount - 1].id.ToString() == filterIdentifier[1]
                            && dataSourceRequest.TreeFilters[iCount - 1].Name == filterIdentifier[2])
                        {
                            for (int j = dataSourceRequest.TreeFilters.Count(); j >= iCount; j--)
                            {
                                dataSourceRequest.TreeFilters.RemoveAt(j - 1);
                            }

                            break;
                        }
                    }
                }
                // In map we are not storing id/name into filter string, so parameterless RemoveTreeFilter return its count as 1.
                else if (filterIdentifier.Count() == 1 && !string.IsNullOrEmpty(filterData))
                {
                    for (var iCount = dataSourceRequest.TreeFilters.Count(); iCount > 0; iCount--)
                    {
                        if (dataSourceRequest.TreeFilters[iCount - 1].id.ToString() == filterData)
                        {
                            for (int j = dataSourceRequest.TreeFilters.Count(); j >= iCount; j--)
                            {
                                dataSourceRequest.TreeFilters.RemoveAt(j - 1);
                            }

                            break;
                        }
                    }
                }
                // Refreshes using the last remaining tree entry, or null when the list is now
                // empty.
                if (dataSourceRequest.TreeFilters.Any())
                {
                    await RefreshListAndTree(dataSourceRequest.TreeFilters[dataSourceRequest.TreeFilters.Count - 1]);
                }
                else
                {
                    await RefreshListAndTree(null);
                }
            }
        }
        /// <summary>
        /// Removes only the first group flagged IsSearchFilter and does not refresh the list.
        /// </summary>
        public void RemoveSearchFilter()
        {
            var filter = dataSourceRequest.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
            if (filter != null)
                dataSourceRequest.CustomFilters.Remove(filter);
        }
        #endregion Methods
    }
    /// <summary>
    /// Derives from Java.Lang.Object so Xamarin can pass it to Android as a Java click listener.
    /// </summary>
    internal class CloseIconListener : Java.Lang.Object, Android.Views.View.IOnClickListener
    {
        /// <summary>
        /// The fragment that created the chip; its type decides which removal path runs.
        /// </summary>
        private Android.Support.V4.App.Fragment fragment;

        public CloseIconListener(Android.Support.V4.App.Fragment _fragment)
        {
            this.fragment = _fragment;
        }
        /// <summary>
        /// Errors are caught here and shown in an alert, so they do not escape the async void
        /// handler.
        /// </summary>
        public async void OnClick(Android.Views.View v)
        {
            try
            {
                Chip chip = (Chip)v;

                //Get filterName from chips content description
                String filterName = chip.ContentDescription;

                // Each known list fragment first removes the chip's text from its search items,
                // then removes the filter from its request; a fragment of any other type is
                // ignored.
                if (fragment is SRListFragment)
                {
                    SRListFragment serviceRequestList = (SRListFragment)fragment;
                    serviceRequestList.RemoveSearchItem(chip.Text);
                    await serviceRequestList.OnRemoveFilter(filterName);
                }
                else if (fragment is WorkOrderListFragment)
                {
                    WorkOrderListFragment workOrderList = (WorkOrderListFragment)fragment;
                    workOrderList.RemoveSearchItem(chip.Text);
                    await workOrderList.OnRemoveFilter(filterName);
                }
                else if (fragment is AssetListFragment)
                {
                    AssetListFragment assetList = (AssetListFragment)fragment;
                    assetList.RemoveSearchItem(chip.Text);
                    await assetList.OnRemoveFilter(filterName);
                }
                else if (fragment is InspectionListFragment)
                {
                    InspectionListFragment inspectionList = (InspectionListFragment)fragment;
                    inspectionList.RemoveSearchItem(chip.Text);
                    await inspectionList.OnRemoveFilter(filterName);
                }
                else if (fragment is CAListFragment)
                {
                    CAListFragment CAList = (CAListFragment)fragment;
                    CAList.RemoveSearchItem(chip.Text);
                    await CAList.OnRemoveFilter(filterName);
                }
                else if (fragment is AddPartFragment)
                {
                    AddPartFragment addPartList = (AddPartFragment)fragment;
                    addPartList.RemoveSearchItem(chip.Text);
                    await addPartList.OnRemoveFilter(filterName);
                }
            }
            catch (Exception exc)
            {
                var message = exc.Handle();
                DialogAlert.Show(this.fragment.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
