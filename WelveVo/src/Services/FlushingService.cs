/*
 * Calls the server's mobile inspection endpoints for flushing records, mostly with
 * isFlushing=true, through the shared ApiService, turning view models into JSON bodies and typed
 * results. FetchPagedFlushing adds a flushing-type filter and an optional search filter to the
 * caller's request, posts it, then fills the result's AppliedFilter map through
 * BuildSelectedFilters and AddAppliedFilter. Failures propagate to the caller from every method
 * except DetachFlushingWO, which reports them as false.
 */
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Services
{
    public class FlushingService
    {
        /// <summary>
        /// Created on first access to Instance and reused, so its ApiService and LookupService
        /// references are shared by all callers.
        /// </summary>
        private static FlushingService _Instance;
        public static FlushingService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new FlushingService();
                }
                return _Instance;
            }
        }
        ApiService apiService;
        LookupService lookupService;

        public FlushingService()
        {
            apiService = ApiService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// The request object is changed in place, so filters added here stay on it for the
        /// caller's later calls; sortBy and sortDir go into the query string exactly as passed.
        /// </summary>
        public async Task<DataSourceResult> FetchPagedFlushing(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "", bool isUserIdRequired = false)
        {
            try
            {
                DataSourceResult result = null;
                // Apply filter
                if (!request.CustomFilters.Any(arg => arg.IsFlushingFilter))
                {
                    // Marked IsFlushingFilter so repeated calls with the same request add the
                    // company's flushing type filter only once.
                    request.CustomFilters.Add(new EntityFilter
                    {
                        Logic = "and",
                        CustomFilters = new List<EntityFilterItem> { new EntityFilterItem {
                                 Property= new [] {"InspectionTypeID"},
                                 Value = lookupService.GetCompanyOption("FlushingType"),
                                 Operator = Helpers.Paging.OperatorComparer.Equals,
                                FilterType = "Type",
                                FilterName =""
                                 } },
                        IsFlushingFilter = true
                    });
                }


                //Apply search filter
                if (!string.IsNullOrEmpty(searchFilter))
                {
                    // Earlier search filters are removed first so only the newest term applies;
                    // ToList copies them so the list can be changed while iterating. With an empty
                    // searchFilter, any earlier search filter stays on the request.
                    foreach (var staleSearch in request.CustomFilters.Where(f => f.IsSearchFilter).ToList())
                    {
                        request.CustomFilters.Remove(staleSearch);
                    }
                    request.CustomFilters.Add(new EntityFilter
                    {
                        IsSearchFilter = true,
                        Logic = "and",
                        CustomFilters = new List<EntityFilterItem> { new EntityFilterItem {
                                 Property= new [] {"InspectionNumber"},
                                 Operator = Helpers.Paging.OperatorComparer.Contains,
                                 Value = searchFilter,
                                 FilterType="Search",
                                 FilterName = searchFilter
                                 }}
                    });
                }

                string reqJson = JsonConvert.SerializeObject(request);
                result = await apiService.PostAsync<DataSourceResult>("/api/mobile/Inspection/Phone/PagedList?isFlushing=true&sortBy=" + sortBy + "&sortDirection=" + sortDir + "&isUserIdRequired=" + isUserIdRequired.ToString(), reqJson);
                // Round-tripping result.Data through JSON turns the loosely typed payload into
                // InspectionListVM items before it is stored back on the result.
                IEnumerable<InspectionListVM> items = JsonConvert.DeserializeObject<IEnumerable<InspectionListVM>>(JsonConvert.SerializeObject(result.Data));
                // An empty search term is passed because the search filter is already on the
                // request and becomes a "Search" entry through its FilterType.
                BuildSelectedFilters(request, string.Empty, result);
                result.Data = items.ToList();
                // The flushing filter item has a blank FilterName, so BuildSelectedFilters files
                // it under "InspectionTypeID". Where returns a sequence rather than null, so the
                // check passes and that entry is removed on every call, hiding the fixed type from
                // the applied filters.
                var flushFilter = result.AppliedFilter.Where(f => f.Key.Equals("InspectionTypeID")).Where(v => v.Value.Equals(lookupService.GetCompanyOption("FlushingType")));
                if (flushFilter != null)
                {
                    result.AppliedFilter.Remove("InspectionTypeID");
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<InspectionVM> UpdateCustomFields(int inspectionID, List<TypeAttributeZoneVM> attributeZones, int InspectionAssetID)
        {
            try
            {
                string json = JsonConvert.SerializeObject(attributeZones);
                // The attribute zones become the JSON body; the inspection ID goes in the path and
                // the asset ID in the query string.
                return await apiService.PostAsync<InspectionVM>("/api/mobile/Inspection/" +
                    inspectionID.ToString() + "/CustomFields?inspectionAssetID=" + InspectionAssetID.ToString(), json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<InspectionVM> GetFlushing(int flushingID)
        {
            try
            {

                var flushing = await apiService.GetAsync<InspectionVM>("/api/mobile/Inspection/" + flushingID.ToString() + "?isFlushing=true");
                if (flushing != null)
                {
                    // Assets come from a separate call with showAll left false, replacing whatever
                    // InspectionAssets the first response held.
                    flushing.InspectionAssets = await FetchFlushingAssets(flushing.InspectionID);
                }
                return flushing;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<InspectionAssetVM>> FetchFlushingAssets(int flushingID, bool showAll = false)
        {
            try
            {
                // showAll.ToString() puts "True" or "False" into the path.
                return await apiService.GetAsync<List<InspectionAssetVM>>("/api/mobile/Inspection/Phone/" + flushingID.ToString() + "/InspectionAssets/" + showAll.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<TypeAttributeZoneVM>> FetchAssetAttributeZones(int InspectionAssetID)
        {
            try
            {
                // Zones are sorted client-side by SortOrder, whatever order the server returns.
                return (await apiService.GetAsync<List<TypeAttributeZoneVM>>("/api/mobile/Inspection/Phone/" + InspectionAssetID.ToString() + "/AssetAttributeZones"))
                    .OrderBy(a => a.SortOrder).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                AutoNumberFormatVM nextNumber = new AutoNumberFormatVM();
                // Offline, the server is not called and a new, unfilled AutoNumberFormatVM is
                // returned.
                if (!Config.IS_OFFLINE)
                {
                    nextNumber = await apiService.GetAsync<AutoNumberFormatVM>("/api/mobile/Inspection/nextnumber");
                }
                return nextNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<InspectionVM> CreateFlushing(InspectionVM inspectionVM)
        {
            try
            {
                string json = JsonConvert.SerializeObject(inspectionVM);
                return await apiService.PostAsync<InspectionVM>("/api/mobile/Inspection/Create?isFlushing=true", json);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<InspectionVM> UpdateFlushing(InspectionVM inspectionVM)
        {
            try
            {
                string json = JsonConvert.SerializeObject(inspectionVM);
                // The server's response replaces the passed reference, so the caller gets the
                // updated record as the server returns it.
                inspectionVM = await apiService.PutAsync<InspectionVM>("/api/mobile/Inspection/Update?isFlushing=true", json);
                return inspectionVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> DeleteFlushing(int inspectionId)
        {
            try
            {
                return await apiService.DeleteAsync<bool>("/api/mobile/inspection/" + inspectionId.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<InspectionAssetVM>> AttachFlushingAssets(int inspectionId, List<InspectionAssetVM> assets)
        {
            try
            {
                string json = JsonConvert.SerializeObject(assets);
                return await apiService.PutAsync<List<InspectionAssetVM>>("/api/mobile/Inspection/Phone/" + inspectionId.ToString() + "/AddInspectionAssets", json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> DetachFlushingAsset(int inspectionAssetId)
        {
            try
            {
                return await apiService.DeleteAsync<bool>("/api/mobile/Inspection/Phone/DetachInspectionAsset//" + inspectionAssetId.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> DetachFlushingWO(Models.WorkOrder.WorkOrderTestVM woTest)
        {
            try
            {
                string json = JsonConvert.SerializeObject(woTest);
                // The response is discarded; success means only that the post threw no exception.
                await apiService.PostAsync<InspectionVM>("/api/mobile/inspection/WOTestDelete", json);
                return true;
            }
            catch (Exception)
            {
                // Unlike the other methods, any exception is turned into false instead of reaching
                // the caller.
                return false;
            }
        }

        public async Task<bool> CanDeleteFlushing(int inspectionId)
        {
            try
            {
                return await apiService.GetAsync<bool>("/api/mobile/inspection/CanDelete/" + inspectionId.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> MarkAssetComplete(int inspectionAssetID)
        {
            try
            {
                return await apiService.GetAsync<bool>("/api/mobile/inspection/" + inspectionAssetID.ToString() + "/SetAssetToComplete");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<InspectionVM> UpdateInspectionStatus(int inspectionID, string status)
        {
            try
            {
                InspectionVM inspection = new InspectionVM();
                // The status string is put into the URL path as given.
                return await apiService.GetAsync<InspectionVM>("/api/mobile/Inspection/" + inspectionID.ToString() + "/Status/" + status + "?isFlushing=true");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Walks every item of every filter group on the request and records it in
        /// result.AppliedFilter, keyed by filter type, with the item's Value as ID and a display
        /// name. The same result object is returned.
        /// </summary>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, string searchFilter, DataSourceResult result)
        {
            foreach (EntityFilterItem filterItem in request.CustomFilters.SelectMany(s => s.CustomFilters))
            {
                // Items with both a name and a type, such as a search item (type "Search", name
                // equal to the term), are filed under their type with that name as display text.
                if (!string.IsNullOrWhiteSpace(filterItem.FilterName) && !string.IsNullOrWhiteSpace(filterItem.FilterType))
                {

                    AddAppliedFilter(filterItem.FilterType, filterItem.Value, filterItem.FilterName, result);
                }
                else
                {
                    // Otherwise the first property name is the key and Value is also the display
                    // text. For the flushing item with Property ["InspectionTypeID"] and a blank
                    // name, the key is "InspectionTypeID".
                    AddAppliedFilter(filterItem.Property.First(), filterItem.Value, filterItem.Value, result);
                    // Writing the name and type back onto the item means the next call with the
                    // same request takes the first branch and files it under the same key.
                    filterItem.FilterName = filterItem.Value;
                    filterItem.FilterType = filterItem.Property.First();
                }
            }

            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);

            }
            return result;

        }

        /// <summary>
        /// AppliedFilter maps each key to a map from ID to display text. A new key gets a fresh
        /// map; an ID already under the key keeps its first display text, so adding ("Search",
        /// "abc", "abc") twice leaves one entry.
        /// </summary>
        public void AddAppliedFilter(string key, string id, string value, DataSourceResult result)
        {
            if (result.AppliedFilter.ContainsKey(key))
            {
                var values = result.AppliedFilter[key];
                if (!values.Keys.Contains(id))
                {
                    values.Add(id, value);
                }
            }
            else
            {
                Dictionary<string, string> vals = new Dictionary<string, string>();
                vals.Add(id, value);
                result.AppliedFilter.Add(key, vals);
            }
        }

    }


}
