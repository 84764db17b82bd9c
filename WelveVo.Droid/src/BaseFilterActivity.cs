/*
 * Base activity for filter screens that keeps the applied filters as a list of EntityFilter
 * groups, each holding a Logic of "or" or "and" plus EntityFilterItem entries. GenerateFilters is
 * the entry point for a tapped option. It first calls CheckFiltersExists, which removes a matching
 * entry and thereby toggles it off, and only when nothing was removed does it merge the new items
 * in by single-select, multiselect or plain rules. Subclasses override OnRowClicked and
 * ReloadFilterList to supply and refresh the option rows. Some choices read or write static state
 * on QuarevikAMFilter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using System.Linq;
using WelveVo.Models.Common;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using Android.Support.V7.App;
using Android.Support.V4.App;
using Android.Support.V4.View;
using WelveVo.Helpers.Paging;
using DroidFragment = Android.Support.V4.App.Fragment;
using DroidFragmentStatePagerAdapter = Android.Support.V4.App.FragmentStatePagerAdapter;
using WelveVo.Services;
using Android.Widget;
using WelveVo.Models.ServiceRequest;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Java.Lang;
using Application = Android.App.Application;

namespace WelveVo.Droid
{
    [Activity(Label = "BaseFilterActivity")]
    public  class BaseFilterActivity : Activity
    {
        public string moduleName = "", segueIdentifier = "", searchText = "";
        public bool filtersApplied, isActive;
        /// <summary>
        /// Static, so the list is shared by every instance of this activity and its subclasses.
        /// </summary>
        public static List<int?> DeptIDs = new List<int?>();
        public List<EntityFilter> filters = new List<EntityFilter>();
        public List<LookupVM> defaultOptions = new List<LookupVM>();
        public List<LookupVM> BackButtonQueue = new List<LookupVM>();
        public bool isAddParts;
        public List<LookupVM> parentDepartments, leadWorkers, supervisors, crews, woTypes, woTask, woCraft,
            woStatuses, woPriorities, woLocation, warehouses, piClasses, piLocation, inspectionStatus, inspectionType;
        public LookupService lookupService;
        public List<LookupVM> srStatuses, srPriorities, srTypes, assesmentTypes, caStatuses, customerTypes;

        /// <summary>
        /// Takes the shared LookupService instance when constructed, so every screen works against
        /// the same service.
        /// </summary>
        public BaseFilterActivity() {
            lookupService = LookupService.Instance;
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Looks for an entry whose joined property path equals option.OptionName and whose Value
        /// equals the OptionID, the Id as a string, or the Text. If one is found it is removed, so
        /// a second tap on an applied option clears it. Returns whether a match was found.
        /// </summary>
        bool CheckFiltersExists(LookupVM option)
        {
            bool isExists = false;
            int filterPos = -1, filterItemPos = -1;
            string filterName = "";
            if (filters != null && filters.Count > 0)
                for (int i = 0; i < filters.Count; i++)
                    for (int j = 0; j < filters[i].CustomFilters.Count; j++)
                    {
                        filterName = string.Join(".", filters[i].CustomFilters[j].Property);
                        if (filterName == option.OptionName)
                            if (filters[i].CustomFilters[j].Value == option.OptionID
                                || filters[i].CustomFilters[j].Value == option.Id.ToString()
                                || filters[i].CustomFilters[j].Value == option.Text)
                            {
                                isExists = true;
                                filterPos = i;
                                filterItemPos = j;
                                // This break leaves only the inner loop, so a later group that
                                // also matches overwrites filterPos and filterItemPos.
                                break;
                            }
                    }
            if (filterPos != -1 && filterItemPos != -1)
            {
                // A group with more entries loses only the matched entry, unless the option is a
                // parent while a parent filter is applied, in which case the whole group goes.
                if (filters[filterPos].CustomFilters.Count > 1)
                {
                    if (option.IsParent && QuarevikAMFilter.parentFilterApplied)
                    {
                        filters.RemoveAt(filterPos);
                        if (!option.IsParent && QuarevikAMFilter.parentFilterApplied)
                            isExists = false;
                    }
                    else
                        filters[filterPos].CustomFilters.RemoveAt(filterItemPos);
                }
                else
                {
                    // Removing a group's last entry removes the group itself, so no empty group is
                    // left behind.
                    filters.RemoveAt(filterPos);
                    if (option.OptionName == "WarehouseID")
                        QuarevikAMFilter.selectedWarehouse = 0;
                }
            }
            return isExists;
        }

        /// <summary>
        /// Adds currentFilters to the filter list when CheckFiltersExists did not just remove the
        /// option. Single-select options replace any "or" group on the same top-level property.
        /// Multiselect options join the group holding the default option's property. All other
        /// options go into an "and" group, keyed by full property path.
        /// </summary>
        public void GenerateFilters(List<EntityFilterItem> currentFilters, LookupVM option)
        {
            bool isOrExists = false;
            if (!CheckFiltersExists(option))
            {
                if (option.IsSingleSelect)
                {
                    if (filters.Count > 0)
                    {
                        List<EntityFilter> optionToRemove = new List<EntityFilter>();

                        foreach (EntityFilter e in filters)
                        {
                            // Groups are matched on the first path segment of their first entry
                            // only, e.g. Property ["Status","Code"] matches any group whose first
                            // entry starts with "Status".
                            if (e.Logic == "or" && e.CustomFilters.Count > 0 && e.CustomFilters[0].Property[0] == currentFilters[0].Property[0])
                                optionToRemove.Add(e);
                        }
                        filters.RemoveAll(optionToRemove.Contains);
                    }
                    // An empty currentFilters still clears the old single-select group without
                    // adding a new one.
                    if (currentFilters.Count > 0)
                        filters.Add(new EntityFilter { Logic = "or", CustomFilters = currentFilters });
                }
                else if (option.IsMultiselect)
                {
                    int OrPos = 0;
                    if (filters.Count > 0)
                    {
                        for (int i = 0; i < filters.Count; i++)
                            for (int j = 0; j < filters[i].CustomFilters.Count; j++)
                                if (string.Join(".", filters[i].CustomFilters[j].Property) == QuarevikAMFilter.defaultSelectedOption.OptionName)
                                {
                                    isOrExists = true;
                                    OrPos = i;
                                }
                        if (!isOrExists)
                        {
                            filters.Add(new EntityFilter { Logic = "or", CustomFilters = currentFilters });
                        }
                        else
                            filters[OrPos].CustomFilters.Add(currentFilters[0]);
                    }
                    else
                    {
                        // A fresh list replaces the empty one, and the first group is built around
                        // the caller's currentFilters list.
                        filters = new List<EntityFilter>();
                        filters.Add(new EntityFilter { Logic = "or", CustomFilters = currentFilters });
                    }
                }
                else
                {
                    if (filters.Count > 0)
                    {
                        int andPos = 0, itemPos = 0;
                        bool isAndItemSame = false;


                        // In this branch isOrExists marks that an "and" group was found; andPos
                        // keeps the last such group.
                        for (int i = 0; i < filters.Count; i++)
                            if (filters[i].Logic == "and")
                            {
                                isOrExists = true;
                                andPos = i;
                                for (int j = 0; j < filters[i].CustomFilters.Count; j++)
                                {
                                    // Property is compared by its joined path, so an equal path
                                    // held in a different instance updates the existing item.
                                    if (string.Join(".", filters[i].CustomFilters[j].Property) == string.Join(".", currentFilters[0].Property))
                                    {
                                        isAndItemSame = true;
                                        itemPos = j;
                                    }
                                }
                            }

                        if (isOrExists)
                        {
                            if (isAndItemSame)
                                filters[andPos].CustomFilters[itemPos].Value = currentFilters[0].Value;
                            else
                                filters[andPos].CustomFilters.Add(currentFilters[0]);
                        }
                        else
                            filters.Add(new EntityFilter { Logic = "and", CustomFilters = currentFilters });
                    }
                    else
                    {
                        filters = new List<EntityFilter>();
                        filters.Add(new EntityFilter { Logic = "and", CustomFilters = currentFilters });
                    }
                }
            }
        }

        /// <summary>
        /// Default hook returning an empty list; subclasses return the option rows for the tapped
        /// option. The zero delay only makes the method awaitable.
        /// </summary>
        public virtual async Task<List<LookupVM>> OnRowClicked(LookupVM selectedOption)
        {
            await Task.Delay(0);

            return new List<LookupVM>();
        }

        /// <summary>
        /// No-op hook that subclasses override to redraw their option list.
        /// </summary>
        public virtual void ReloadFilterList(List<LookupVM> treefilterOptions) { }

    }
}
