/*
 * Provides inspection operations for the mobile app, sending each call either to the remote API
 * through ApiService or, when Config.IS_OFFLINE is set, to the local InspectionRepository. In
 * offline mode, writes also record the intended API request in QueueRepository. One shared
 * instance is reached through Instance, and its constructor captures the other services' shared
 * instances. Offline create and update first queue the request, then fill in the domain and
 * lookup-derived status fields, then store the view model locally. Paged listing in both modes
 * ends in BuildSelectedFilters, which records the active filters in the result's AppliedFilter
 * dictionary.
 */
using Newtonsoft.Json;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Services
{
    public class InspectionService
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static InspectionService _Instance;
        private ApiService apiService;
        private LookupService lookupService;
        private InspectionRepository inspectionRepository;
        private QueueRepository queueRepository;
        private WorkOrderService workOrderService;

        public static InspectionService Instance
        {
            get
            {                
                if (_Instance == null)
                {
                    _Instance = new InspectionService();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Reads each collaborator's Instance property once, so this object keeps the references it
        /// saw at construction.
        /// </summary>
        public InspectionService()
        {
            apiService = ApiService.Instance;
            lookupService = LookupService.Instance;
            inspectionRepository = InspectionRepository.Instance;
            queueRepository = QueueRepository.Instance;
            workOrderService = WorkOrderService.Instance;
        }

        public async Task Init()
        {
            await inspectionRepository.InitTables();
        }

        public async Task InitCustomFields()
        {
            await inspectionRepository.InitCustomFields();
        }

        /// <summary>
        /// Offline, the sort goes onto the request and the repository applies searchFilter. Online,
        /// the search becomes a Contains filter on InspectionNumber, the request is posted, and the
        /// returned rows are retyped as InspectionListVM. Either way the result comes back with
        /// AppliedFilter filled.
        /// </summary>
        public async Task<DataSourceResult> FetchPagedInspections(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "", bool isUserIdRequired = false)
        {
            try
            {
                DataSourceResult result = null;
                if (Config.IS_OFFLINE)
                {
                    // Only the exact text "asc" gives ascending order; "ASC", "desc", an empty
                    // string or null all give descending.
                    request.Sort = new SortDescriptor { Member = sortBy, SortDirection = (sortDir == "asc") ? ListSortDirection.Ascending : ListSortDirection.Descending };
                    var localResult = await inspectionRepository.FetchAsync(request, searchFilter);
                    // searchFilter is passed here because offline the search is not among
                    // request.CustomFilters, so BuildSelectedFilters must add the "Search" entry
                    // itself.
                    result = BuildSelectedFilters(request, searchFilter, localResult);
                }
                else
                {
                    // The filter is appended to the caller's request object, so the request is
                    // changed by this call.
                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        request.CustomFilters.Add(new EntityFilter
                        {
                            IsSearchFilter = true,
                            Logic = "and",
                            CustomFilters = new List<EntityFilterItem>()
                            {
                                new EntityFilterItem
                                {
                                    // FilterName and FilterType are both set so that
                                    // BuildSelectedFilters takes its first branch and records this
                                    // entry under the key "Search".
                                    Property = new string[] { "InspectionNumber" },
                                    Operator = OperatorComparer.Contains,
                                    Value = searchFilter,
                                    FilterType = "Search",
                                    FilterName = searchFilter,
                                },
                            }
                        });
                    }

                    var jsonData = JsonConvert.SerializeObject(request);
                    // Replace works on the whole JSON text, so every occurrence of "DepartmentID"
                    // changes, in property names and in string values alike.
                    jsonData = jsonData.Replace("DepartmentID", "DepartmentId");
                    // The query values are joined in as given, and bool.ToString() sends "True" or
                    // "False".
                    result = await apiService.PostAsync<DataSourceResult>("/api/mobile/Inspection/Phone/PagedList?sortBy=" + sortBy + "&sortDirection=" + sortDir + "&isUserIdRequired=" + isUserIdRequired.ToString(), jsonData);
                    // Serializing result.Data and reading it back turns whatever objects the
                    // deserializer produced for Data into typed InspectionListVM items.
                    var inspectionList = JsonConvert.DeserializeObject<IEnumerable<InspectionListVM>>(JsonConvert.SerializeObject(result.Data));
                    // An empty search is passed because the search already sits in CustomFilters.
                    // The return value is not needed because result is filled in place.
                    BuildSelectedFilters(request, string.Empty, result);
                    result.Data = inspectionList.ToList();
                }

                return result;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches one page sorted by InspectionDate descending and saves it locally. On the first
        /// call it also works out the page count and fetches pages 2 onward, one after another. The
        /// loop starts at 2, so the first call is expected to carry page 1. Recursive calls pass
        /// false, so they do not start their own loops.
        /// </summary>
        public async Task LoadPagedInspections(DataSourceRequest request, bool isFirstRequest)
        {
            try
            {
                request.Sort = new SortDescriptor { Member = "InspectionDate", SortDirection = ListSortDirection.Descending };
                var jsonData = JsonConvert.SerializeObject(request);
                var datasourceResult = await apiService.PostAsync<DataSourceResultVM<InspectionVM>>("/api/mobile/inspection/PagedList?sortBy=InspectionDate&sortDirection=desc", jsonData);
                // A null response or a Total of zero ends the load, with nothing saved and no
                // further pages requested.
                if (datasourceResult != null && datasourceResult.Total > 0)
                {
                    await inspectionRepository.SaveReloadedInspectionList(datasourceResult.Data);

                    if (isFirstRequest)
                    {
                        // Example: Total 45 and PageSize 20 give remainder 5, two full pages and
                        // one partial page, so pageCount is 3 and pages 2 and 3 are fetched. A
                        // PageSize of 0 throws DivideByZeroException.
                        var remainderPageCount = datasourceResult.Total % request.PageSize;
                        var fullPageCount = datasourceResult.Total / request.PageSize;
                        var nextPageCount = (remainderPageCount == 0 ? 0 : 1);
                        var pageCount = fullPageCount + nextPageCount;
                        // The same request object is reused, so after the loop request.Page holds
                        // the last page number.
                        for (int i = 2; i <= pageCount; i++)
                        {
                            request.Page = i;
                            await LoadPagedInspections(request, false);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Online, the server supplies the next number. Offline, a placeholder is built locally.
        /// </summary>
        public async Task<AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                var result = new AutoNumberFormatVM();
                if (!Config.IS_OFFLINE)
                {
                    result = await apiService.GetAsync<AutoNumberFormatVM>("/api/mobile/Inspection/nextnumber");
                }
                else
                {
                    Random rnd = new Random();
                    // Random.Next excludes its upper bound, so the number runs from 100 to 998,
                    // for example "Offline-417".
                    result.NextID = string.Format("Offline-{0}", rnd.Next(100, 999));
                    result.IsLocked = true;
                    result.AutoGenerate = true;
                }

                return result;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<InspectionVM> GetInspection(int inspectionID)
        {
            try
            {
                InspectionVM result = null;
                if (Config.IS_OFFLINE)
                {
                    // Offline reads only the local copy.
                    result = await inspectionRepository.GetAsync(inspectionID);
                }
                else
                {
                    result = await apiService.GetAsync<InspectionVM>("/api/mobile/Inspection/" + inspectionID);
                }

                return result;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, OL_CreateInspection queues the create and stores the inspection locally.
        /// Online, the server's response is returned in place of the argument.
        /// </summary>
        public async Task<InspectionVM> CreateInspection(InspectionVM inspectionVM)
        {
            try
            {
                var result = new InspectionVM();
                if (Config.IS_OFFLINE)
                {
                    result = await OL_CreateInspection(inspectionVM);
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(inspectionVM);
                    result = await apiService.PostAsync<InspectionVM>("/api/mobile/Inspection/Create", jsonData);
                }
                return result;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<InspectionVM> UpdateInspection(InspectionVM inspectionVM)
        {
            try
            {
                if (Config.IS_OFFLINE)
                {
                    var localInspection = await inspectionRepository.GetAsync(inspectionVM.InspectionID);
                    // Offline, the locally stored comments win when the incoming comments are null
                    // or shorter. Example: local "abc def" (7 characters) against incoming "abc"
                    // keeps the local text; incoming "abc def ghi" replaces it.
                    if ((localInspection.Comments != null) && (inspectionVM.Comments == null || localInspection.Comments.Length > inspectionVM.Comments.Length))
                    {
                        inspectionVM.Comments = localInspection.Comments;
                    }
                    inspectionVM = await OL_UpdateInspection(inspectionVM);
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(inspectionVM);
                    // The server's version replaces the caller's object in what is returned.
                    inspectionVM = await apiService.PutAsync<InspectionVM>("/api/mobile/Inspection/update", jsonData);
                }
                return inspectionVM;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// There is no offline branch here: deletion always calls the API.
        /// </summary>
        public async Task<bool> DeleteInspection(int inspectionId)
        {
            try
            {
                return await apiService.DeleteAsync<bool>("/api/mobile/inspection/" + inspectionId);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<bool> CanDeleteInspection(int inspectionId)
        {
            return await apiService.GetAsync<bool>("/api/mobile/inspection/CanDelete/" + inspectionId);
        }

        /// <summary>
        /// Offline, the status is set on the local copy. OL_UpdateInspection then queues a PUT and
        /// saves, and the result is saved again. Online, a GET with the status in the path performs
        /// the change.
        /// </summary>
        public async Task<InspectionVM> UpdateInspectionStatus(int inspectionID, string status)
        {
            try
            {
                var updatedInspection = new InspectionVM();
                if (Config.IS_OFFLINE)
                {
                    updatedInspection = await OL_GetInspection(inspectionID);
                    // The queued payload carries this raw status value. The stored copy may
                    // instead get the lookup's display text from OL_SetInspectionDetails.
                    updatedInspection.InspectionStatus = status;
                    updatedInspection = await OL_UpdateInspection(updatedInspection);
                    await inspectionRepository.UpdateAsync(updatedInspection);
                }
                else
                {
                    updatedInspection = await apiService.GetAsync<InspectionVM>("/api/mobile/Inspection/" + inspectionID + "/Status/" + status);
                }
                return updatedInspection;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<InspectionVM> AddWOToInspection(WorkOrderTestVM woTest)
        {
            try
            {
                var inspectionResponse = new InspectionVM();
                if (Config.IS_OFFLINE)
                {
                    inspectionResponse = await OL_AddWOToInspection(woTest);
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(woTest);
                    inspectionResponse = await apiService.PostAsync<InspectionVM>("/api/mobile/inspection/Test", jsonData);
                }
                return inspectionResponse;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Always calls the API. It returns true whenever the POST completes without throwing, and
        /// the response is discarded.
        /// </summary>
        public async Task<bool> DetachInspectionWO(WorkOrderTestVM woTest)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(woTest);
                await apiService.PostAsync<InspectionVM>("/api/mobile/inspection/WOTestDelete", jsonData);
                return true;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// The create is always posted to the API, whatever IS_OFFLINE says. The work order is
        /// linked only when the response has no ErrorMessage. The link goes through
        /// AddWOToInspection, which does check IS_OFFLINE. The creation response is returned, not
        /// the result of the link.
        /// </summary>
        public async Task<InspectionVM> CreateInspectionWithTest(InspectionVM inspectionVM, int WOID)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(inspectionVM);
                var updatedInspection = await apiService.PostAsync<InspectionVM>("/api/mobile/Inspection/Create", jsonData);
                if (string.IsNullOrEmpty(updatedInspection.ErrorMessage))
                {
                    var woIDs = new List<int>();
                    woIDs.Add(WOID);
                    var woTest = new WorkOrderTestVM
                    {
                        AssetID = updatedInspection.AssetID,
                        ModuleName = "Inspection",
                        TestId = updatedInspection.InspectionID,
                        WOIds = woIDs,
                    };
                    await AddWOToInspection(woTest);
                }
                return updatedInspection;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<IList<TypeAttributeZoneVM>> FetchPreviousCustomFields(int? typeId, int assetId)
        {
            try
            {
                // A null typeId joins as an empty string, giving for example
                // "/api/mobile/Inspection//CustomFields/5".
                var url = "/api/mobile/Inspection/" + typeId + "/CustomFields/" + assetId.ToString();
                return await apiService.GetAsync<List<TypeAttributeZoneVM>>(url);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        public async Task<IList<TypeAttributeZoneVM>> FetchAttributeZones(int? typeId)
        {
            try
            {
                List<TypeAttributeZoneVM> result = new List<TypeAttributeZoneVM>();
                if (Config.IS_OFFLINE)
                {
                    // Offline, the zones come from the custom-field tables that the OL_Fetch
                    // methods fill.
                    result = await inspectionRepository.OL_FetchInpectionCustomFields(typeId);
                }
                else
                {
                    var url = "/api/mobile/Inspection/AttributeZones/" + typeId;
                    result = await apiService.GetAsync<List<TypeAttributeZoneVM>>(url);
                }
                
                return result;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a server-supplied inspection into the local store regardless of mode.
        /// </summary>
        public async Task RefreshInspection(InspectionVM inspectionVM)
        {
            await inspectionRepository.SaveReloadedInspection(inspectionVM);
        }

        public async Task<List<CAInsInfoVM>> CreateFromAsset(CAInsFromAssetVM model)
        {
            try
            {
                var postData = JsonConvert.SerializeObject(model);
                var resultJson = await apiService.PostAsync<IList<CAInsInfoVM>>("/api/mobile/inspection/CreateFromAsset", postData);
                // ToList throws ArgumentNullException if the API returns null.
                return resultJson.ToList();
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        #region Offline-Mode Methods

        /// <summary>
        /// SaveToQueue returns the ID that the new inspection uses locally. The payload is
        /// serialized before that ID is assigned, so the queued JSON keeps the caller's original
        /// InspectionID and status.
        /// </summary>
        public async Task<InspectionVM> OL_CreateInspection(InspectionVM inspectionVM)
        {
            try
            {
                var response = inspectionVM;
                var localInspectionId = await queueRepository.SaveToQueue(null, "Inspection", "Post", "/api/mobile/Inspection/Create", ProcessType.ADD, null, null, JsonConvert.SerializeObject(inspectionVM));
                response.InspectionID = localInspectionId;
                inspectionVM = await OL_SetInspectionDetails(inspectionVM);
                await inspectionRepository.CreateAsync(inspectionVM);
                return inspectionVM;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        private async Task<InspectionVM> OL_GetInspection(int inspectionId)
        {
            try
            {
                return await inspectionRepository.GetAsync(inspectionId);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// DomainID comes from Preferences, with 0 when no value is stored. If the lookup finds the
        /// status, its display text and color replace the stored value; otherwise the status is
        /// left unchanged.
        /// </summary>
        private async Task<InspectionVM> OL_SetInspectionDetails(InspectionVM inspectionVM)
        {
            inspectionVM.DomainID = Preferences.Get("DomainID", 0);
            var status = await lookupService.GetOption(inspectionVM.InspectionStatus, "InspectionStatus");
            if (status != null)
            {
                inspectionVM.InspectionStatusColor = status.Color;
                inspectionVM.InspectionStatus = status.Text;
            }
            return inspectionVM;
        }

        public async Task<InspectionVM> OL_UpdateInspection(InspectionVM inspectionVM)
        {
            try
            {
                // The queued JSON is taken before OL_SetInspectionDetails runs, so it holds the
                // status as the caller supplied it.
                await queueRepository.SaveToQueue(inspectionVM.InspectionID, "Inspection", "Put", "/api/mobile/Inspection/update", ProcessType.UPDATE, null, null, JsonConvert.SerializeObject(inspectionVM));
                inspectionVM = await OL_SetInspectionDetails(inspectionVM);
                await inspectionRepository.UpdateAsync(inspectionVM);
                return inspectionVM;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false when the inspection is not stored locally. Otherwise it appends the
        /// comment and saves. No queue entry is made here. A null CommentsVM makes ToList throw.
        /// </summary>
        public async Task<bool> OL_AddComment(CommentsVM comment)
        {
            try
            {
                var inspection = await OL_GetInspection(comment.EntityId);
                if (inspection == null)
                {
                    return false;
                }
                var updatedList = inspection.CommentsVM.ToList();
                updatedList.Add(comment);
                inspection.CommentsVM = updatedList;
                await inspectionRepository.UpdateAsync(inspection);
                return true;
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the link request under ProcessType.WO_FROM_INS and adds only the first work order
        /// in WOIds to the in-memory list. An empty WOIds list throws. The updated inspection is
        /// returned without being written back to inspectionRepository.
        /// </summary>
        public async Task<InspectionVM> OL_AddWOToInspection(WorkOrderTestVM woTest)
        {
            List<WorkOrderListVM> woList = new List<WorkOrderListVM>();

            var inspection = await OL_GetInspection(woTest.TestId);

            // A null WorkOrders list starts from the empty list created above.
            if (inspection.WorkOrders != null)
            {
                woList = inspection.WorkOrders.ToList();
            }

            await queueRepository.SaveToQueue(woTest.TestId, "Inspection", "Post", "/api/mobile/inspection/Test", ProcessType.WO_FROM_INS, null, null, JsonConvert.SerializeObject(woTest));
            var wo = await workOrderService.OL_GetWorkOrder(woTest.WOIds[0]);

            woList.Add(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(wo));
            inspection.WorkOrders = woList;
            return inspection;
        }

        /// <summary>
        /// Makes the same repository call as InitCustomFields, inside a try block that rethrows.
        /// </summary>
        public async Task InitCustomFieldTables()
        {
            try
            {
                await inspectionRepository.InitCustomFields();
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads the inspection zones from the lookups endpoint and stores them locally for
        /// offline use.
        /// </summary>
        public async Task OL_FetchInspectionZones()
        {
            try
            {
                var zoneDataSet = await apiService.GetAsync<IList<InspectionZoneVM>>("/api/mobile/lookups/OLInspectionZones");
                await inspectionRepository.OL_SaveInspectionZonesAsync(zoneDataSet);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads the custom field definitions and stores them locally.
        /// </summary>
        public async Task OL_FetchInsCustomFields()
        {
            try
            {
                IList<InspectionCustomFieldVM> lookups = await apiService.GetAsync<IList<InspectionCustomFieldVM>>("/api/mobile/lookups/OLInspectionCustomFields");
                await inspectionRepository.OL_SaveInsCustomFieldAsync(lookups);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads the choice options for the custom fields and stores them locally.
        /// </summary>
        public async Task OL_FetchInsCustomFieldOptions()
        {
            try
            {
                IList<InsCustomFieldOptionVM> options = await apiService.GetAsync<IList<InsCustomFieldOptionVM>>("/api/mobile/lookups/OLInspectionCustomFieldOptions");
                await inspectionRepository.OL_SaveInsCustomFieldOptionAsync(options);
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// Flattens every nested filter item. Items with both a name and a type are recorded under
        /// their type. Other items are recorded under their first Property, with Value as both the
        /// id and the label. Those items also get FilterName and FilterType written back onto the
        /// request, so later calls take the first branch. An item with an empty Property array
        /// makes First throw.
        /// </summary>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, string searchFilter, DataSourceResult result)
        {
            foreach (var item in request.CustomFilters.SelectMany(s => s.CustomFilters))
            {
                if (!string.IsNullOrWhiteSpace(item.FilterName) && !string.IsNullOrWhiteSpace(item.FilterType))
                {
                    AddAppliedFilter(item.FilterType, item.Value, item.FilterName, result);
                }
                else
                {
                    AddAppliedFilter(item.Property.First(), item.Value, item.Value, result);
                    item.FilterName = item.Value;
                    item.FilterType = item.Property.First();
                }
            }

            // Used by the offline path, where the search is not among the request's filters; it is
            // recorded under the key "Search".
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }

            return result;
        }

        /// <summary>
        /// AppliedFilter maps a filter key to an id-to-label dictionary. For an id that is already
        /// present, the first label is kept and later ones are ignored. Example: adding ("Status",
        /// "3", "Open") twice leaves one entry, "3"→"Open". A null id makes Dictionary.Add throw
        /// ArgumentNullException.
        /// </summary>
        public void AddAppliedFilter(string key, string id, string value, DataSourceResult result)
        {
            if (result.AppliedFilter.ContainsKey(key))
            {
                var dict = result.AppliedFilter[key];
                if (!dict.Keys.Contains(id))
                {
                    dict.Add(id, value);
                }
            }
            else
            {
                var dict = new Dictionary<string, string>();
                dict.Add(id, value);
                result.AppliedFilter.Add(key, dict);
            }
        }

        #endregion Offline-Mode Methods
    }
}
