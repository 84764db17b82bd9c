/*
 * Serves work orders to the app from either the web API or a local SQLite store, choosing the path
 * by checking Config.IS_OFFLINE at call time. Online calls send JSON to mobile endpoints and
 * return the server's updated work order. Offline, most edits are written to QueueRepository as
 * pending requests; the id the queue hands back becomes the local id of the new record, and a
 * patched copy of the work order is saved with WorkOrderRepository. Several operations always go
 * to the API, whichever mode is set. Completion percentage, the applied-filter dictionaries and
 * the displayed cost totals are computed here, so both paths produce the same view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelveVo.Entities;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Agreement;
using WelveVo.Models.PreventiveMaintenance;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Xamarin.Essentials;
using WelveVo.Models.Warehouse;

namespace WelveVo.Services
{
    public class WorkOrderService
    {
        /// <summary>
        /// Backing field for the Instance property. It is created on first access, with no locking.
        /// </summary>
        static WorkOrderService _Instance;
        /// <summary>
        /// Every collaborator below is taken from its own shared Instance in the constructor, so
        /// all WorkOrderService objects use the same API client, repositories and services.
        /// </summary>
        private ApiService apiService;
        private WorkOrderRepository workOrderRepository;
        private QueueRepository queueRepository;
        private LookupService lookupService;
        private ServiceRequestService serviceRequestService;
        private AssetInventoryService assetService;
        private WarehouseRepository warehouseRepository;

        /// <summary>
        /// Lazily created shared instance. Callers that go through Instance all share one service
        /// and, through it, the same repositories.
        /// </summary>
        public static WorkOrderService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new WorkOrderService();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Only copies references to the shared singletons. No I/O happens until a method is
        /// called, and Init is what creates the local tables.
        /// </summary>
        public WorkOrderService()
        {
            apiService = ApiService.Instance;
            workOrderRepository = WorkOrderRepository.Instance;
            queueRepository = QueueRepository.Instance;
            lookupService = LookupService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            assetService = AssetInventoryService.Instance;
            warehouseRepository = WarehouseRepository.Instance;
        }

        /// <summary>
        /// Asks WorkOrderRepository to create its local tables. Any failure propagates unchanged,
        /// as with the bare catch-and-rethrow used throughout this class.
        /// </summary>
        public async Task Init()
        {
            try
            {
                await workOrderRepository.InitTables();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To use it for Sorting and Searching from Device side
        /// </summary>
        /// <param name="request"></param>
        /// <param name="searchFilter"></param>
        /// <returns></returns>
        public async Task<DataSourceResult> FetchPagedWorkOrders(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "", bool isUserIdRequired = false)
        {
            // Offline, the sort and search are passed straight to the local repository query.
            // Online, the search is converted into a request filter and the server does the
            // sorting. In both cases the applied-filter map on the result is filled from the
            // request.
            try
            {
                /* Offline Mode */
                if (Config.IS_OFFLINE)
                {
                    // Any sortDir other than the exact lowercase "asc" sorts descending. For
                    // example, "ASC" and "desc" both give Descending.
                    request.Sort = new SortDescriptor { Member = sortBy, SortDirection = sortDir == "asc" ? ListSortDirection.Ascending : ListSortDirection.Descending };
                    var result = await workOrderRepository.FetchAsync(request, searchFilter);

                    BuildSelectedFilters(request, searchFilter, result);

                    return result;
                }
                /* Online Mode */
                else
                {
                    // The search text becomes a Contains filter on WONumber and is appended to
                    // request.CustomFilters. The caller's request is changed by this, so passing
                    // the same request object twice adds a second search filter.
                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        request.CustomFilters.Add(new EntityFilter
                        {
                            IsSearchFilter = true,
                            Logic = "and",
                            CustomFilters = new List<EntityFilterItem>() { new EntityFilterItem { Property = new string[] { "WONumber" }, Operator = OperatorComparer.Contains, Value = searchFilter, FilterType = "Search", FilterName=searchFilter } }
                        });
                    }
                    var requestData = JsonConvert.SerializeObject(request);
                    // sortBy, sortDir and isUserIdRequired travel as query-string values, not in
                    // the JSON body. The bool is formatted as "True" or "False".
                    var result = await apiService.PostAsync<DataSourceResult>(String.Format("/api/mobile/WorkOrders/Phone/PagedList?sortBy={0}&sortDirection={1}&isUserIdRequired={2}", sortBy, sortDir, isUserIdRequired), requestData);

                    // result.Data comes back as loosely typed JSON. Serializing it and
                    // deserializing it again turns it into typed WorkOrderListVM items before it
                    // replaces Data.
                    var WOList = JsonConvert.DeserializeObject<IEnumerable<WorkOrderListVM>>(JsonConvert.SerializeObject(result.Data));

                    // An empty search string is passed here because the online search already sits
                    // in CustomFilters with FilterType "Search". The filter loop records it under
                    // the same "Search" key.
                    BuildSelectedFilters(request, string.Empty, result);

                    result.Data = WOList.ToList();
                    return result;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads every page of work orders and stores each page locally. Only the first call
        /// (isFirstRequest true) works out the page count and loops. The recursive calls pass
        /// false, so the recursion is only one level deep.
        /// </summary>
        public async Task LoadPagedWorkOrders(DataSourceRequest request, bool isFirstRequest, bool isSearch = false)
        {
            try
            {
                // The sort is forced to WODate descending on every call, overriding whatever sort
                // the caller set.
                request.Sort = new SortDescriptor { Member = "WODate", SortDirection = ListSortDirection.Descending };
                var requestData = JsonConvert.SerializeObject(request);
                var datasourceResult = await apiService.PostAsync<DataSourceResultVM<WorkOrderVM>>("/api/mobile/WorkOrders/PagedList/" + isSearch, requestData);

                // A null result or a zero Total stops here, so nothing is saved and no further
                // pages are requested.
                if (datasourceResult != null && datasourceResult.Total > 0)
                {
                    await workOrderRepository.SaveReloadedWorkOrderList(datasourceResult.Data);

                    #region For next call

                    if (isFirstRequest)
                    {
                        // This is ceiling division. For example, Total 45 with PageSize 20 gives
                        // quotient 2 and remainder 5, so one extra page is added, making 3 pages
                        // in all. A PageSize of 0 throws DivideByZeroException.
                        int remainder = datasourceResult.Total % request.PageSize;
                        int quotient = datasourceResult.Total / request.PageSize;
                        int additionalPage = remainder == 0 ? 0 : 1;
                        int woPageCount = quotient + additionalPage;

                        // Page 1 was already fetched by this call, so the loop starts at 2. It
                        // reuses and changes the same request object, so afterwards request.Page
                        // holds the last page number.
                        for (int i = 2; i <= woPageCount; i++)
                        {
                            request.Page = i;
                            await LoadPagedWorkOrders(request, false, isSearch);
                        }
                    }
                    #endregion
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a work order obtained elsewhere into the local store, with no API call and no
        /// percentage recalculation.
        /// </summary>
        public async Task RefreshWorkOrder(WorkOrderVM workOrder)
        {
            await workOrderRepository.SaveReloadedWorkOrder(workOrder);

        }

        /// <summary>
        /// Offline, this reads the local copy. Online, the server copy replaces the local one. If
        /// the server returns nothing, or a WOID of 0 or less, the local row is deleted.
        /// </summary>
        public async Task<WorkOrderVM> ReLoadWorkOrder(int woId)
        {
            try
            {
                WorkOrderVM workOrder;
                if (Config.IS_OFFLINE)
                {
                    workOrder = await OL_GetWorkOrder(woId);
                }
                else
                {
                    workOrder = await apiService.GetAsync<WorkOrderVM>("/api/mobile/workorders/" + woId);

                    // A missing or non-positive WOID from the server is treated as meaning the
                    // work order no longer exists on the server.
                    if (workOrder != null && workOrder.WOID > 0)
                    {
                        await workOrderRepository.SaveReloadedWorkOrder(workOrder);
                    }
                    else
                    {
                        // The local copy is read before it is deleted, so the caller still
                        // receives the deleted record. It receives null if no local copy existed.
                        workOrder = await workOrderRepository.GetAsync(woId);
                        if (workOrder != null)
                        {
                            await workOrderRepository.DeleteAsync(woId);
                        }

                    }
                }

                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads from the local store or the API depending on mode. Any real result (non-null, WOID
        /// not 0) gets a freshly computed PercentComplete and is recorded in the recent list. The
        /// resetPosition flag is passed through to SetRecentWorkOrder.
        /// </summary>
        public async Task<WorkOrderVM> GetWorkOrder(int WOID, bool resetPosition = true)
        {
            try
            {
                WorkOrderVM workOrder = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {
                    workOrder = await workOrderRepository.GetAsync(WOID);
                }
                else
                {
                    workOrder = await apiService.GetAsync<WorkOrderVM>("/api/mobile/workorders/" + WOID);
                }

                /*if percent complete is not there & workorder is there then re-calculate that time have this scenario on on online scenario with response from API*/
                if (workOrder != null && workOrder.WOID != 0)
                {
                    workOrder.PercentComplete = CalculatePercentComplete(workOrder);

                    // The full view model is mapped down to a list item before being stored as a
                    // recent work order, so FetchRecentWorkOrders returns this reduced shape.
                    workOrderRepository.SetRecentWorkOrder(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(workOrder), resetPosition: resetPosition);
                }
                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<WorkOrderVM> CreateWorkOrder(WorkOrderVM workOrder, bool reloadAsset = false)
        {
            WorkOrderVM updatedModel;
            try
            {
                updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {
                    var result = await OL_CreateWorkOrder(workOrder, reloadAsset);
                    updatedModel = result;
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(workOrder);
                    var result = await apiService.PostAsync<WorkOrderVM>("/api/mobile/workorders", jsonData);
                    // Notifications are started on a thread-pool task that is not awaited. The
                    // caller gets its result without waiting, and errors from that call never
                    // reach this method.
                    updatedModel = result;

                    /* Trigger & Forget */
                    Task.Run(async () => await TriggerNotifications(updatedModel.WOID));
                }

                return updatedModel;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the update is queued and saved locally through OL_UpdateWorkOrder. Online, it
        /// is sent with PUT, and notifications are started for the new state together with the
        /// server-supplied OldEntity.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWorkOrder(WorkOrderVM workOrder)
        {
            WorkOrderVM updatedModel;
            try
            {
                updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {
                    #region Edge case: Reload Comments if any comments added when offline with updating WO properties
                    // OL_AddComment writes comments directly into the stored work order, so the
                    // caller's copy can be missing some. For example, if 5 comments are stored and
                    // the incoming copy has 3, the stored 5 are kept. If the incoming copy has as
                    // many or more, its own list wins.
                    var currentWorkOrder = await GetWorkOrder(workOrder.WOID);
                    if (currentWorkOrder.WOComments.Count() > workOrder.WOComments.Count())
                    {
                        workOrder.WOComments = currentWorkOrder.WOComments;
                    }
                    #endregion

                    var result = await OL_UpdateWorkOrder(workOrder);
                    updatedModel = result;
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(workOrder);
                    var result = await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders", jsonData);
                    updatedModel = result;

                    // The completion percentage is recomputed only when the server reported no
                    // error message.
                    if (string.IsNullOrEmpty(updatedModel.ErrorMessage))
                    {
                        updatedModel.PercentComplete = CalculatePercentComplete(updatedModel);
                    }

                    /* Trigger & Forget */
                    Task.Run(async () => await TriggerNotifications(updatedModel.WOID, updatedModel.OldEntity));

            }

                return updatedModel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used only when do not have any ASSET attached
        /// </summary>
        /// <param name="workOrderID"></param>
        /// <returns></returns>
        public async Task<bool> DeleteWorkOrder(int workOrderID)
        {
            try
            {
                // The delete always goes to the API, whatever the mode. The local recent-list
                // entry is removed only when the server answers true.
                var response = await apiService.DeleteAsync<bool>("/api/mobile/workorders/" + workOrderID);

                /* For Both OFFLINE & ONLINE */
                //Delete WO entry from Recents
                if (response)
                {
                    workOrderRepository.DeleteRecentWorkOrder(workOrderID);
                }

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts oldEntity as the raw request body. It defaults to an empty string when there is no
        /// earlier state to compare against.
        /// </summary>
        public async Task TriggerNotifications(int WOID, string oldEntity = "")
        {
            try
            {
                await apiService.PostAsync<string>("/api/mobile/WorkOrders/FireNotifications/" + WOID, oldEntity);
            }
            catch (Exception)
            {
                throw;
            }

        }

        #region Work Order ~ Assets 
        /// <summary>
        /// OL_AddAssets checks the mode itself, so this method is just a pass-through for both
        /// online and offline.
        /// </summary>
        public async Task<WorkOrderVM> AddAssets(List<AssetListVM> selectedAssets, int WOID)
        {
            try
            {
                return await OL_AddAssets(selectedAssets, WOID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the asset change is queued and the returned work order is saved locally.
        /// Online, the server applies it and returns the updated work order, which is not written
        /// to the local store here.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWorkOrderAsset(WorkOrderAssetVM woAsset)
        {
            try
            {

                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    updatedModel = await OL_UpdateWorkOrderAsset(woAsset);

                    #region Save Updated WO to Local DB

                    // Saving happens here rather than inside OL_UpdateWorkOrderAsset. That helper
                    // only queues the request and patches the in-memory copy.
                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {

                    var jsonData = JsonConvert.SerializeObject(woAsset);
                    updatedModel = await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/woasset", jsonData);
                }

                return updatedModel;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks a single work-order asset complete. In both modes the percentage is recomputed
        /// from the returned work order before it is handed back.
        /// </summary>
        public async Task<WorkOrderVM> MarkWOAssetComplete(int woID, int woAssetID)
        {
            try
            {
                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    updatedModel = await OL_MarkWOAssetComplete(woID, woAssetID);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {

                    updatedModel = await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workorders/{woID}/WOAsset/SetAssetComplete/{woAssetID}", string.Empty);
                }

                // The percentage is recalculated locally even online, so the value shown follows
                // the same asset/checklist rule as everywhere else in this class.
                double percentComplete = CalculatePercentComplete(updatedModel);
                updatedModel.PercentComplete = percentComplete;

                return updatedModel;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks every asset on the work order complete through the queue or the API.
        /// </summary>
        public async Task<bool> UpdateWOAssetStatus(int WOID)
        {
            try
            {
                WorkOrderVM result = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    result = await OL_UpdateWOAssetStatus(WOID);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(result);

                    #endregion
                }
                else
                {
                    result = await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workorders/{WOID}/WOAsset/SetIsComplete", string.Empty);

                }


                // The resulting work order is not returned. The method returns true whenever no
                // exception was thrown.
                return true;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sums the nullable asset costs. Null entries are skipped and an empty list gives 0. The
        /// sum is rounded to 2 places and formatted with plain ToString, so 12.5 appears as "12.5",
        /// not "12.50".
        /// </summary>
        public string GetAssetTotalCost(List<WorkOrderAssetVM> items)
        {
            try
            {
                double totalCost = Math.Round(items.Sum(x => x.Cost).Value, 2);
                return totalCost.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only read of the assets with their PM and meter-reading details.
        /// </summary>
        public async Task<WOAssetsWithPMAndReadingDetailsVM> GetMeterReadingWOAssets(int WOID)
        {
            try
            {
                return await apiService.GetAsync<WOAssetsWithPMAndReadingDetailsVM>($"/api/mobile/workOrders/MeterReadingWOAssets/{WOID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only delete. The returned work order is discarded, and true means only that the
        /// call did not throw.
        /// </summary>
        public async Task<bool> DeleteWOAsset(int WOID, int WOAssetID)
        {
            try
            {
                var response = await apiService.DeleteAsync<WorkOrderVM>("/api/mobile/workorders/" + WOID + "/WOAsset/" + WOAssetID);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the work order through GetWorkOrder, which also refreshes its position in the
        /// recent list, and then returns its attached costs.
        /// </summary>
        public async Task<List<WorkOrderAttachCostVM>> GetAttachCosts(int WOID, string resourceType)
        {
            try
            {
                var attachedCost = new List<WorkOrderAttachCostVM>();
                var model = await GetWorkOrder(WOID);

                attachedCost = model.AttachCosts.ToList();

                // A null or empty resourceType returns every cost. Otherwise the match on
                // ResourceType is exact and case-sensitive.
                if (!string.IsNullOrEmpty(resourceType))
                {
                    //Applied Filter
                    attachedCost = model.AttachCosts.Where(c => c.ResourceType == resourceType).ToList();
                }

                return attachedCost;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the attached costs of one asset into a new list, so the caller can change the
        /// list without touching the work order's own collection.
        /// </summary>
        public async Task<List<WorkOrderAttachCostVM>> GetAssetAttachedCost(int WOID, int WOAssetID)
        {
            try
            {
                var assosiatedCosts = new List<WorkOrderAttachCostVM>();

                var model = await GetWorkOrder(WOID);

                // The WOAssetID is expected to exist on the work order. FirstOrDefault gives null
                // otherwise, and the next line then dereferences that null.
                var wOAssetToLook = model.WorkOrderAssets.Where(a => a.WOAssetID == WOAssetID).FirstOrDefault();

                if (wOAssetToLook.AttachedCost != null)
                {
                    foreach (var item in wOAssetToLook.AttachedCost)
                    {
                        assosiatedCosts.Add(item);
                    }
                }

                return assosiatedCosts;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. The costs are the JSON body, while the work order id and asset id travel in
        /// the URL. The returned work order is discarded.
        /// </summary>
        public async Task<bool> AttachExistingCost(int WOID, int assetID, List<WorkOrderAttachCostVM> costs)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(costs);
                var result = await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workorders/{WOID}/AttachExistingCost/{assetID}", jsonData);

                return true;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only delete. The cost's resource id is taken from the text of WOResourceID before
        /// the request is made.
        /// </summary>
        public async Task<bool> DeleteAttachedCost(int WOID, WorkOrderAttachCostVM cost)
        {
            try
            {
                char[] delimiters = new char[] { ':' };

                // Only the part before the first ':' is used. For example, "42:x" gives 42. A
                // first part that is not numeric makes Convert.ToInt32 throw. The parsed value is
                // also written back into cost.ResourceID.
                var splitValue = cost.WOResourceID.Split(delimiters);
                cost.ResourceID = Convert.ToInt32(splitValue[0]);

                await apiService.DeleteAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/DeleteCost/{cost.ResourceID}");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Work Order ~ Resources
        /// <summary>
        /// Offline, the resource change is queued and the patched work order saved locally. Online,
        /// it is sent with PUT.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWOResource(WorkOrderResourceVM woResource)
        {
            try
            {
                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    updatedModel = await OL_UpdateWOResource(woResource);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {

                    var jsonData = JsonConvert.SerializeObject(woResource);
                    updatedModel = await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/woresource", jsonData);
                }
                return updatedModel;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the resource update and swaps the changed resource into the local copy. Returns
        /// null without queuing when the work order is not stored locally.
        /// </summary>
        private async Task<WorkOrderVM> OL_UpdateWOResource(WorkOrderResourceVM UpdatedResourceVM)
        {
            try
            {
                var currentWO = await OL_GetWorkOrder(UpdatedResourceVM.WOID);

                if (currentWO != null)
                {
                    #region Queue Entry for Updating Resource in WO
                    // The WOResourceID is passed as the queue entry's key so the pending PUT can
                    // be tied to that resource.
                    await queueRepository.SaveToQueue(UpdatedResourceVM.WOID, "WorkOrder", "Put", "/api/mobile/workorders/woresource", ProcessType.RESOURCE_UPDATE, UpdatedResourceVM.WOResourceID, null, JsonConvert.SerializeObject(UpdatedResourceVM));
                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                    // The old entry is removed by id and the new one appended, so the edited
                    // resource moves to the end of the list.
                    var assets = currentWO.WorkOrderResource.Where(t => t.WOResourceID != UpdatedResourceVM.WOResourceID).ToList();

                    assets.Add(UpdatedResourceVM);

                    currentWO.WorkOrderResource = assets;
                    #endregion

                    
                }
                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the new resource gets its id from the queue and is saved in the local work
        /// order. Online, the server creates it with POST.
        /// </summary>
        public async Task<WorkOrderVM> CreateWOResource(WorkOrderResourceVM woResource)
        {
            try
            {
                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    updatedModel = await OL_CreateWOResource(woResource);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {

                    var jsonData = JsonConvert.SerializeObject(woResource);
                    updatedModel = await apiService.PostAsync<WorkOrderVM>("/api/mobile/workOrders/woresource", jsonData);
                }
                return updatedModel;

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Online-only. The time entry is posted and the server's updated work order returned.
        /// </summary>
        public async Task<WorkOrderVM> WOAddTime(AddTimeVM model)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(model);
                return await apiService.PostAsync<WorkOrderVM>("/api/mobile/workOrders/AddTime", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rounds the summed TotalCost to 2 places and formats it with "F", whose default precision
        /// is two decimals. For example, 1234.5 becomes "1234.50".
        /// </summary>
        public string GetRescTotalCost(IEnumerable<WorkOrderResourceVM> items)
        {
            return Math.Round(items.Sum(x => x.TotalCost).Value, 2).ToString("F");
        }

        /// <summary>
        /// Online-only delete that returns true once the call completes without throwing.
        /// </summary>
        public async Task<bool> DeleteWOResc(int WOID, int WORescID)
        {
            try
            {
                var result = await apiService.DeleteAsync<WorkOrderVM>("/api/mobile/workOrders/" + WOID + "/woresource/" + WORescID);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Work Order ~ Misc Cost
        /// <summary>
        /// Updating a misc cost is online-only, unlike creating one, which also has an offline
        /// path.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWOMiscCost(MiscCostVM woMiscCost)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(woMiscCost);
                return await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/womisccost", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the misc cost is queued and added to the local work order. Online, it is posted
        /// to the server.
        /// </summary>
        public async Task<WorkOrderVM> CreateWOMiscCost(MiscCostVM woMiscCost)
        {
            try
            {
                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {

                    updatedModel = await OL_CreateWOMiscCost(woMiscCost);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {

                    var jsonData = JsonConvert.SerializeObject(woMiscCost);
                    updatedModel = await apiService.PostAsync<WorkOrderVM>("/api/mobile/workorders/womisccost", jsonData);
                }
                return updatedModel;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same rounding and "F" formatting as the other cost totals, applied to MiscTotalCost.
        /// </summary>
        public string GetMiscTotalCost(IEnumerable<MiscCostVM> items)
        {
            return Math.Round(items.Sum(x => x.MiscTotalCost).Value, 2).ToString("F");
        }

        /// <summary>
        /// Online-only delete. The server response is discarded.
        /// </summary>
        public async Task<bool> DeleteWOMiscCost(int WOID, int WOMiscCostID)
        {
            try
            {
                var response = await apiService.DeleteAsync<WorkOrderVM>("/api/mobile/workOrders/" + WOID + "/womisccost/" + WOMiscCostID);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Work Order ~ Parts
        /// <summary>
        /// Online-only. The resource id and createPO flag are appended to the path, and the flag is
        /// formatted as "True" or "False".
        /// </summary>
        public async Task<WorkOrderVM> UpdateNSMaterialResource(int resourceID, MaterialResourceVM materialResource, bool createPO = false)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(materialResource);
                return await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/NSMaterialResource/" + resourceID + "/" + createPO, jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only update of the actual figures of a material resource.
        /// </summary>
        public async Task<WorkOrderVM> UpdateNSMaterialResourceActual(int resourceID, MaterialResourceVM materialResource)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(materialResource);
                return await apiService.PutAsync<WorkOrderVM>("/api/mobile/WorkOrders/UpdateMaterialResource/" + resourceID, jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses "N2", which adds group separators for the current culture. For example, 1234.5
        /// becomes "1,234.50", unlike the "F" format used for the other totals.
        /// </summary>
        public string GetPartTotalCost(IEnumerable<MaterialResourceVM> items)
        {
            return Math.Round(items.Sum(x => x.TotalCost).Value, 2).ToString("N2");
        }
        #endregion

        #region Work Order ~ Service Requests
        /// <summary>
        /// Fetches one page of linked work orders. The sort is moved from the request into path
        /// segments, along with the current work order id and the filter flag.
        /// </summary>
        public async Task<DataSourceResult> LoadLinkedWO(DataSourceRequest request, int currentWOID = 0, bool isWorkOrderFilter = true)
        {
            try
            {
                // When request.Sort is null, the defaults are WODate ascending. Only an explicit
                // Descending gives "desc".
                string sortDirection = request.Sort != null && request.Sort.SortDirection == ListSortDirection.Descending ? "desc" : "asc";
                string sortedColumn = request.Sort != null ? request.Sort.Member : "WODate";

                var requestData = JsonConvert.SerializeObject(request);
                var result = await apiService.PostAsync<DataSourceResult>($"/api/mobile/workorders/LinkedWOList/{currentWOID}/{sortedColumn}/{sortDirection}/{isWorkOrderFilter}", requestData);

                // Same JSON round trip as the paged list, here producing LinkedWOListVM items.
                var WOsVM = JsonConvert.DeserializeObject<IEnumerable<LinkedWOListVM>>(JsonConvert.SerializeObject(result.Data));

                result.Data = WOsVM.ToList();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Returns the id the server reports as the last work order in the chain.
        /// </summary>
        public async Task<int> GetLastChainedWorkOrder(int woID)
        {
            try
            {
                return await apiService.GetAsync<int>("/api/mobile/workOrders/LastChainedWO/" + woID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. A GET asks the server to reparent woID under currentWOID and returns the
        /// resulting work order.
        /// </summary>
        public async Task<WorkOrderVM> ReparentWorkOrder(int woID, int currentWOID)
        {
            try
            {
                return await apiService.GetAsync<WorkOrderVM>($"/api/mobile/workOrders/ReparentWorkOrder/{woID}/{currentWOID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. The returned work order is ignored, and true means only that no exception
        /// was thrown.
        /// </summary>
        public async Task<bool> AddChainedWorkOrders(int woID, int currentWoID)
        {
            try
            {
                await apiService.GetAsync<WorkOrderVM>($"/api/mobile/workOrders/{woID}/AddChainedWorkOrders/{currentWoID}");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends an empty JSON object as the PUT body, because the work order and service request
        /// ids are already in the path.
        /// </summary>
        public async Task LinkServiceRequest(int WOID, int SRID)
        {
            try
            {
                await apiService.PutAsync<string>($"/api/mobile/workorders/{WOID}/LinkServiceRequest/{SRID}", "{}");

                // The work order is read again through GetWorkOrder, which in online mode fetches
                // it from the API and refreshes its recent-list entry.
                var woAmended = await GetWorkOrder(WOID);
                woAmended.SRID = SRID;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Work Order ~ Material Resources / Parts
        /// <summary>
        /// Offline, the parts are queued one by one and the local work order and stock quantities
        /// are updated. Online, the whole list is posted in one request, with createPO in the path.
        /// </summary>
        public async Task<WorkOrderVM> CreateMaterialResource(int woId, List<MaterialResourceVM> materialResourceList, bool createPO = false)
        {
            try
            {
                var updatedWO = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {
                    updatedWO = await OL_CreateMaterialResource(materialResourceList, woId, createPO);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedWO);

                    #endregion
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(materialResourceList);
                    updatedWO = await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workorders/{woId}/MaterialResource/{createPO}", jsonData);
                }
                return updatedWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The PUT returns only a bool. The full work order is then re-read through GetWorkOrder,
        /// so in offline mode that read comes from the local store.
        /// </summary>
        public async Task<WorkOrderVM> UpdateMaterialResource(int resourceID, MaterialResourceVM materialResource)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(materialResource);
                var result = await apiService.PutAsync<bool>("/api/mobile/workorders/MaterialResourceBasicInfo/" + resourceID, jsonData);

                return await GetWorkOrder(materialResource.WOID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only update of the actual units used.
        /// </summary>
        public async Task<WorkOrderVM> UpdateMaterialResourceUnits(int resourceID, MaterialResourceVM materialResource)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(materialResource);
                return await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/MaterialResource/UpdateActual/" + resourceID, jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Although it removes a material resource, it is sent as a POST whose body is
        /// the list of serial numbers.
        /// </summary>
        public async Task<WorkOrderVM> DeleteMaterialResource(int woId, int resourceID, List<CollectPartDTO> serialNumbers)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(serialNumbers);
                return await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workorders/{woId}/MaterialResource/{resourceID}", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Adds further units of a material resource. The work order id is in the path
        /// and the resource details are in the body.
        /// </summary>
        public async Task<WorkOrderVM> AddMoreMaterialResourceUnits(int woID, MaterialResourceVM materialResource)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(materialResource);
                return await apiService.PutAsync<WorkOrderVM>("/api/mobile/workorders/MaterialResource/" + woID, jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        /// <summary>
        /// Online-only check. All five values are appended to the path by plain string
        /// concatenation.
        /// </summary>
        public async Task<bool> CheckAutoRevaluateInventory(int woId, int partId, int warehouseId, int locationId, double quantity)
        {
            try
            {
                return await apiService.GetAsync<bool>("/api/mobile/workorders/" + woId + "/AutoRevaluateInventory/" + partId + "/" + warehouseId + "/" + locationId + "//" + quantity);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps part-detail rows onto new material resources. ResourceID takes PartID and UnitCost
        /// takes AvgCost. A null Avalaible becomes 0 and a null IsKit becomes false. ResourceType
        /// is always "Material".
        /// </summary>
        public List<MaterialResourceVM> GenerateMaterialResourceVM(List<PartDetailVM> partsDetailList)
        {
            return partsDetailList.Select(w => new MaterialResourceVM()
            {
                PartsDetailID = w.PartsDetailID,
                PartName = w.PartName,
                PartNumber = w.PartNumber,
                AvailableQty = w.Avalaible.GetValueOrDefault(),
                LocationID = w.LocationID,
                WarehouseID = w.WarehouseID,
                ResourceID = w.PartID, // PartsMaster ID
                UOM = w.UOM,
                UOMSale = w.UOMSale,
                UnitCost = w.AvgCost,
                WarehouseName = w.WarehouseName,
                LocationName = w.LocationName,
                CostMethod = w.CostMethod,
                AvgCost = w.AvgCost,
                PartCost = w.PartCost,
                ResourceType = "Material",
                IsKit = w.IsKit.GetValueOrDefault(),
                CollectPartDetail = w.CollectPartDetail,
                Units = w.ActualUnits,
                EstimatedUnits = w.EstimatedUnits,
                PartsIssueDetail = w.IssueDetails
            }).ToList();
        }

        /// <summary>
        /// Online-only. The status change is sent as a GET with the status text in the path.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWorkOrderStatus(int WOID, string status)
        {
            try
            {
                return await apiService.GetAsync<WorkOrderVM>($"/api/mobile/workorders/{WOID}/Status/{status}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Work Order ~ Tasks
        /// <summary>
        /// Online-only. Task create and update use the same URL and differ only in the HTTP method.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWOTask(int woId, WorkOrderTaskVM woTask)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(woTask);
                return await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workOrders/{woId}/Task", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Posts the new task and returns the server's updated work order.
        /// </summary>
        public async Task<WorkOrderVM> CreateWOTask(int woId, WorkOrderTaskVM woTask)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(woTask);
                return await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workOrders/{woId}/Task", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only delete. Returns true once the call completes without throwing.
        /// </summary>
        public async Task<bool> DeleteWOTask(int WOID, int WOTaskID)
        {
            try
            {
                var response = await apiService.DeleteAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/Task/{WOTaskID}");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. The PUT carries an empty body, and the server response is discarded.
        /// </summary>
        public async Task<bool> MarkWOTaskComplete(int WOID, int WOTaskID)
        {
            try
            {
                var response = await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/TaskComplete/{WOTaskID}", string.Empty);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Work Order ~ Checklist
        /// <summary>
        /// Online-only. Posts the checklist item to the work order's Checklist endpoint.
        /// </summary>
        public async Task<WorkOrderVM> CreateWOChecklist(int WOID, WorkOrderCheckListVM checklist)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(checklist);
                return await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/Checklist", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. The checklist item is addressed by its own id, not by the work order id.
        /// </summary>
        public async Task<WorkOrderVM> UpdateWOChecklist(int woChecklistID, WorkOrderCheckListVM checklist)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(checklist);
                return await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workOrders/Checklist/{woChecklistID}", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only delete by checklist id. Returns true once the call completes without
        /// throwing.
        /// </summary>
        public async Task<bool> DeleteWOCheckList(int woChecklistID)
        {
            try
            {
                await apiService.DeleteAsync<WorkOrderVM>($"/api/mobile/workOrders/Checklist/{woChecklistID}");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The only checklist operation with an offline path. Offline, it is queued, applied to the
        /// local copy and saved.
        /// </summary>
        public async Task<WorkOrderVM> CompleteWOChecklists(int WOID, CompleteAllChecklistVM completeAllVM)
        {
            try
            {
                var updatedModel = new WorkOrderVM();
                if (Config.IS_OFFLINE)
                {
                    updatedModel = await OL_CompleteWOChecklists(WOID, completeAllVM);

                    #region Save Updated WO to Local DB

                    await workOrderRepository.UpdateAsync(updatedModel);

                    #endregion
                }
                else
                {
                    var jsonData = JsonConvert.SerializeObject(completeAllVM);
                    updatedModel = await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workOrders/CompleteWOChecklist/{WOID}", jsonData);
                }
                return updatedModel;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        /// <summary>
        /// Sent as a PUT because the task ids travel in the body. searchTerm is placed unencoded in
        /// the last path segment.
        /// </summary>
        public async Task<List<TaskChecklistVM>> GetTaskChecklist(int WOID, int[] taskIds, string searchTerm)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(taskIds);
                return (await apiService.PutAsync<List<TaskChecklistVM>>($"/api/mobile/workOrders/TaskChecklist/{WOID}/{searchTerm}", jsonData)).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Posts the chosen checklist ids for the work order and returns the updated
        /// work order.
        /// </summary>
        public async Task<WorkOrderVM> AddTaskChecklist(List<int> selectedIds, int WOID)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(selectedIds);
                return await apiService.PutAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/TaskList", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Work Order ~ Agreement
        /// <summary>
        /// Same rounding and "F" formatting as the resource total, applied to agreement TotalCost.
        /// </summary>
        public string GetAgreementTotalCost(IEnumerable<WOAgreementVM> items)
        {
            return Math.Round(items.Sum(x => x.TotalCost).Value, 2).ToString("F");
        }

        /// <summary>
        /// Online-only. The server response wraps a bool in ResponseVM.
        /// </summary>
        public async Task<ResponseVM<Boolean>> UpdateAgreementResource(WOAgreementVM agreementResource)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(agreementResource);
                return await apiService.PutAsync<ResponseVM<Boolean>>($"/api/mobile/WorkOrders/WOAgreementResource/{agreementResource.WOResourceID}", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Sends the selected agreement item details as one JSON list.
        /// </summary>
        public async Task<ResponseVM<Boolean>> AddWOAgreementResource(int woId, List<AGItemRequisitionDetailVM> mAGItems)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(mAGItems);
                return await apiService.PostAsync<ResponseVM<Boolean>>($"/api/mobile/WorkOrders/{woId}/WOAgrementResource", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only GET. Returns the server's bool.
        /// </summary>
        public async Task<bool> AttachWOVendorResource(int woId, int agreementId)
        {
            try
            {
                return await apiService.GetAsync<bool>("/api/mobile/WorkOrders/" + woId + "/AgreementResource/" + agreementId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Unlike its neighbours, this has no try/catch, which makes no difference
        /// because those handlers only rethrow.
        /// </summary>
        public async Task<bool> DeleteAgreementResource(int woResourceId)
        {
            return await apiService.DeleteAsync<bool>("/api/mobile/WorkOrders/WOAgrementResource/" + woResourceId);
        }
        #endregion

        #region Filters
        /// <summary>
        /// In use in Pagin & Fetch workorders both
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, string searchFilter, DataSourceResult result)
        {
            // Walks every item in every request filter group and records each one in
            // result.AppliedFilter, grouped by filter type.
            foreach (var item in request.CustomFilters.SelectMany(s => s.CustomFilters))
            {
                // An item that already has both a display name and a type is recorded as it is.
                if (!string.IsNullOrWhiteSpace(item.FilterName) && !string.IsNullOrWhiteSpace(item.FilterType))
                {
                    AddAppliedFilter(item.FilterType, item.Value, item.FilterName, result);
                }
                else
                {
                    // An item with no name or no type uses its first Property as the key and its
                    // Value as both the id and the display text. These are written back into the
                    // item. For example, Property ["Status"] and Value "Open" give
                    // AppliedFilter["Status"]["Open"] = "Open". An empty Property array makes
                    // First() throw.
                    AddAppliedFilter(item.Property.First(), item.Value, item.Value, result);
                    item.FilterName = item.Value;
                    item.FilterType = item.Property.First();
                }
            }

            // The offline search text is recorded under "Search". Because AddAppliedFilter ignores
            // duplicate ids, repeating it is harmless.
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }

            return result;
        }

        /// <summary>
        /// AppliedFilter maps a filter key to an inner id-to-display dictionary, which is created
        /// the first time the key is seen. result.AppliedFilter must already exist.
        /// </summary>
        public void AddAppliedFilter(string key, string id, string value, DataSourceResult result)
        {
            if (result.AppliedFilter.ContainsKey(key))
            {
                Dictionary<string, string> dictionary = result.AppliedFilter[key];

                // The first display value for an id is kept, and later duplicates are ignored
                // rather than overwritten.
                if (!dictionary.Keys.Contains(id))
                {
                    dictionary.Add(id, value);
                }
            }
            else
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add(id, value);
                result.AppliedFilter.Add(key, dictionary);
            }
        }
        #endregion

        #region Work Order PM 
        /// <summary>
        /// Posts the asset ids and returns the asset list from the server.
        /// </summary>
        public async Task<WorkOrderAssetListVM> ReplaceAssetWO(int[] assetID)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(assetID);
                return await apiService.PostAsync<WorkOrderAssetListVM>("/api/WorkOrders/Assets", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of PM templates, converting Data into PMDetailsVM items with the same
        /// JSON round trip as the paged lists.
        /// </summary>
        public async Task<DataSourceResult> GetPMTemplates(DataSourceRequest request)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(request);
                var result = await apiService.PostAsync<DataSourceResult>("/api/mobile/WorkOrders/PreventiveMaintenanceTemplates", jsonData);

                var PMTasks = JsonConvert.DeserializeObject<IEnumerable<PMDetailsVM>>(JsonConvert.SerializeObject(result.Data));
                result.Data = PMTasks.ToList();
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Returns a work order built from the given PM template.
        /// </summary>
        public async Task<WorkOrderVM> GetWOPMTemplate(int PMID)
        {
            try
            {
                return await apiService.GetAsync<WorkOrderVM>("/api/mobile/WorkOrders/PMTemplates/" + PMID);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Assets take precedence: when the work order has any assets, checklist items are ignored.
        /// When it has neither, the result is 0. A null workOrder throws.
        /// </summary>
        public double CalculatePercentComplete(WorkOrderVM workOrder)
        {
            double percentComplete = 0;
            try
            {
                //Asset Percent Complete Calculation
                if (workOrder.WorkOrderAssets != null && workOrder.WorkOrderAssets.Count() > 0)
                {
                    // Only an IsComplete value of true counts. Null and false are both treated as
                    // not complete.
                    var selectedValues = workOrder.WorkOrderAssets.Where(r => r.IsComplete == true).ToList();
                    // This is integer division, so the result is truncated before it becomes a
                    // double. For example, 3 of 7 complete gives 300 / 7 = 42, not 42.86.
                    percentComplete = selectedValues.Any() ? (selectedValues.Count() * 100 / workOrder.WorkOrderAssets.Count()) : 0;
                }
                //Checklist Percent Complete Calculation
                else if (workOrder.WorkOrderCheckList != null && workOrder.WorkOrderCheckList.Any())
                {
                    // Only items whose CheckListCheck1 is true count toward the percentage, using
                    // the same truncating division.
                    var selectedValues = workOrder.WorkOrderCheckList.Where(r => r.CheckListCheck1 == true).ToList();
                    percentComplete = selectedValues.Any() ? (selectedValues.Count() * 100 / workOrder.WorkOrderCheckList.Count()) : 0;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return percentComplete;
        }

        public async Task<AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                var model = new AutoNumberFormatVM();
                if (!Config.IS_OFFLINE)
                {
                    model = await apiService.GetAsync<AutoNumberFormatVM>("/api/mobile/workorders/nextNumber");
                }
                else
                {
                    Random random = new Random();
                    // Random.Next excludes its upper bound, so the suffix runs from 100 to 998.
                    // Numbers can repeat between calls.
                    model.NextID = String.Format("Offline-{0}", random.Next(100, 999));
                    model.IsLocked = true;
                    model.AutoGenerate = true;
                }
                return model;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Asks the server to recalculate the cost and returns true without reading
        /// the response.
        /// </summary>
        public async Task<bool> CalculateCost(int WOID)
        {
            try
            {
                await apiService.GetAsync<WorkOrderVM>($"/api/mobile/workOrders/CalculateCost/{WOID}");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only read of the quick-pick presets.
        /// </summary>
        public async Task<List<WOQuickPickVM>> FetchQuickPickWOFilters()
        {
            try
            {
                return await apiService.GetAsync<List<WOQuickPickVM>>("/api/mobile/WorkOrders/QuickPickPreference");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Online-only. Posts a quick-pick preset and returns the new work order.
        /// </summary>
        public async Task<WorkOrderVM> CreateQuickWO(WOQuickPickVM quickPickVM)
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(quickPickVM);
                return await apiService.PostAsync<WorkOrderVM>("/api/mobile/WorkOrders/QuickAddWO", jsonData);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region OFFLINE
        /// <summary>
        /// Reads the stored work order and recomputes PercentComplete. Returns null when it is not
        /// stored locally.
        /// </summary>
        public async Task<WorkOrderVM> OL_GetWorkOrder(int WOID)
        {
            try
            {
                WorkOrderVM workOrder = await workOrderRepository.GetAsync(WOID);

                if (workOrder != null)
                {
                    workOrder.PercentComplete = CalculatePercentComplete(workOrder);
                }

                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Order matters: the update is queued first, then enriched for display, saved locally, and
        /// finally the linked service request is refreshed.
        /// </summary>
        private async Task<WorkOrderVM> OL_UpdateWorkOrder(WorkOrderVM workOrder, bool reloadAsset = false)
        {
            try
            {

                #region Queue Entry for Updating WO

                // The payload is serialized before OL_SetWorkOrderDetails runs, so the queued PUT
                // carries the caller's values without the display fields added below.
                await queueRepository.SaveToQueue(workOrder.WOID, "WorkOrder", "Put", "/api/mobile/workOrders", ProcessType.UPDATE, null, null, JsonConvert.SerializeObject(workOrder));


                #endregion

                // Fills in DomainID, status and priority colours, resolution and cause text, and
                // the percentage. It also pushes WO details onto a linked service request.
                workOrder = await OL_SetWorkOrderDetails(workOrder);


                #region Update WO in Local DB

                await workOrderRepository.UpdateAsync(workOrder);
                #endregion

                #region Update SR due to related WO updates

                // Both null and 0 are treated as "no linked service request".
                if (workOrder.SRID.HasValue && workOrder.SRID != 0)
                {
                    await serviceRequestService.ReloadServiceRequest(workOrder.SRID.Value);
                }

                #endregion

                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Enriches an offline work order from cached lookups so it displays like a server-built
        /// one. Fields whose lookup is not found are left unchanged.
        /// </summary>
        private async Task<WorkOrderVM> OL_SetWorkOrderDetails(WorkOrderVM workOrder)
        {
            // Read from device preferences. It is 0 when nothing has been stored under "DomainID".
            workOrder.DomainID = Preferences.Get("DomainID", 0);

            #region Work Order Status

            var woStatus = await lookupService.GetOption(workOrder.WOStatus, "WOStatus");

            if (woStatus != null)
            {
                workOrder.WOStatusColor = woStatus.Color;
                // Takes the first three characters of the status value. A value shorter than three
                // characters throws ArgumentOutOfRangeException.
                workOrder.WOStatusInitial = woStatus.OptionValue.Substring(0, 3);
            }

            #endregion

            #region Work Order Priority

            // The priority options are fetched without awaiting, unlike the other lookups in this
            // method.
            var priorities = lookupService.GetOptions("WOPriority");

            if (priorities != null && !String.IsNullOrEmpty(workOrder.WOPriority))
            {
                // WOPriority may hold either the option id or its value, so both are compared. The
                // first match supplies the colour and display text.
                var woPriority = priorities.Where(priority => priority.OptionID.Equals(workOrder.WOPriority) || priority.OptionValue.Equals(workOrder.WOPriority)).FirstOrDefault();

                if (woPriority != null)
                {
                    workOrder.WOPriorityColor = woPriority.Color;
                    workOrder.WOPriorityValue = woPriority.Text;
                }
            }

            #endregion

            #region Work Order ~ Resolution

            if (workOrder.ResolutionID.HasValue)
            {
                var wOResolution = await lookupService.GetResolution(workOrder.ResolutionID.Value);
                if (wOResolution != null)
                {
                    workOrder.Resolution = wOResolution.Text;
                }
            }

            #endregion

            #region Work Order ~ Cause

            if (workOrder.CauseID.HasValue)
            {
                var wOCause = await lookupService.GetCause(workOrder.CauseID.Value);
                if (wOCause != null)
                {
                    workOrder.Cause = wOCause.CauseName;
                }
            }

            #endregion

            // Recomputed after the other details are filled in so the stored copy carries a
            // current percentage.
            workOrder.PercentComplete = CalculatePercentComplete(workOrder);

            // Only checks HasValue, so an SRID of 0 still triggers the service-request update,
            // unlike the non-zero check in OL_UpdateWorkOrder.
            if (workOrder.SRID.HasValue)
            {
                await serviceRequestService.OL_UpdateSROnWO(workOrder);
            }

            return workOrder;
        }

       /// <summary>
       /// OFFLINE
       /// </summary>
       /// <param name="workOrder"></param>
       /// <param name="reloadAsset"></param>
       /// <returns></returns>
        private async Task<WorkOrderVM> OL_CreateWorkOrder(WorkOrderVM workOrder, bool reloadAsset = false)
        {
            try
            {
                // resultWO and workOrder refer to the same object, so setting resultWO.WOID also
                // sets workOrder.WOID.
                var resultWO = workOrder;

                // The queue's returned id becomes the local WOID. The process type is WO_FROM_SR
                // when a service request is linked, and ADD otherwise. The payload is serialized
                // before that id is assigned.
                int WOID = await queueRepository.SaveToQueue(null, "WorkOrder", "Post", "/api/mobile/workOrders", workOrder.SRID != null ? ProcessType.WO_FROM_SR : ProcessType.ADD, null, null, JsonConvert.SerializeObject(workOrder));

                resultWO.WOID = WOID;

                // The enriched work order is what gets stored, so the local copy carries display
                // fields that the queued payload lacks.
                workOrder = await OL_SetWorkOrderDetails(workOrder);

                #region Adding New Work Order to Local DB
                await workOrderRepository.CreateAsync(workOrder);
                #endregion

                // WorkOrderAssets must not be null here, because Count is read without a check.
                if (workOrder.WorkOrderAssets.Count > 0)
                {
                    #region  Load Assets from local database in background (while Auto match new reading notifications creation Assets will be required)

                    if (reloadAsset)
                    {
                        foreach (var seletedAsset in workOrder.WorkOrderAssets)
                        {
                            await assetService.GetAsset(seletedAsset.AssetID);
                        }
                    }

                    #endregion
                }


                // When a service request is linked, it is reloaded, updated with the new work
                // order's details, saved offline, and mapped back onto the work order.
                if (workOrder.SRID != null)
                {
                    var srVm = await serviceRequestService.GetServiceRequest(workOrder.SRID.Value, true);

                    // The service request's status text is set directly to "WO In Progress" and
                    // not looked up from an option list.
                    srVm.SRStatus = "WO In Progress";
                    srVm.WOID = workOrder.WOID;
                    srVm.WONumber = workOrder.WONumber;
                    srVm.WOStatus = workOrder.WOStatus;
                    srVm.WOStatusColor = workOrder.WOStatusColor;
                    srVm.TaskID = workOrder.MainTaskID;
                    srVm.TaskName = workOrder.MainTask;
                    srVm.WODate = workOrder.WODate;
                    srVm.WOType = workOrder.WOType;
                    srVm.WODesc = workOrder.WODescription;

                    // The returned service request replaces srVm so that the work order's copy is
                    // mapped from the saved version.
                    srVm = await serviceRequestService.OL_UpdateServiceRequest(srVm, true);

                    var woSrVM = WorkOrderMapper.Map_ServiceRequestVM_WorkOrderSRVM(srVm);

                    workOrder.ServiceRequest = woSrVM;

                    #region Save Updated WO to Local DB

                    // A second save is needed because CreateAsync above stored the work order
                    // before ServiceRequest was attached.
                    await workOrderRepository.UpdateAsync(workOrder);

                    #endregion

                }

                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles both modes despite its prefix. Offline, it queues one entry per asset, patches
        /// the local work order and saves it. Online, it posts all asset ids at once.
        /// </summary>
        private async Task<WorkOrderVM> OL_AddAssets(List<AssetListVM> selectedAssets, int WOID)
        {
            try
            {
                var updatedWO = new WorkOrderVM();
                // The id list is built up front but is only sent in the online branch.
                var jsonData = JsonConvert.SerializeObject(selectedAssets.Select(a => a.AssetID).ToList());

                // The check is repeated here because AddAssets routes both modes through this
                // method.
                if (Config.IS_OFFLINE)
                {

                    /* Grab WO from local db*/
                    WorkOrderVM currentWO = await OL_GetWorkOrder(WOID);

                    /* Create WoAsset Locally */
                    foreach (var asset in selectedAssets)
                    {
                        WorkOrderAssetVM woAsset = WorkOrderMapper.Map_AssetListVM_WorkOrderAssetVM(asset);

                        woAsset.WOID = WOID;
                        // Custom fields are fetched again for each asset, so each asset gets its
                        // own list.
                        woAsset.CustomFields = (await lookupService.FetchCustomFields("WorkOrderAsset")).ToList();

                        #region Queue Entry
                        var assetID = new List<int>();
                        assetID.Add(asset.AssetID); // Only 1 Asset Can be added at a time

                        // Each asset gets its own queue entry holding a one-element id list. The
                        // entry's id becomes the local WOAssetID. The URL keeps the literal
                        // "{WOID}" text, and the work order id is passed separately as the first
                        // argument.
                        int WOAssetID = await queueRepository.SaveToQueue(WOID, "WorkOrder", "Post", "/api/mobile/workOrders/{WOID}/woasset", ProcessType.ASSET_ADD, null, null, JsonConvert.SerializeObject(assetID));

                        woAsset.WOAssetID = WOAssetID;
                        #endregion

                        currentWO.WorkOrderAssets.Add(woAsset);
                    }


                    /* Update Details */
                    updatedWO = await OL_AssetCompleteUpdateWOVM(currentWO);


                    #region Save Updated WO to Local DB

                    // The work order is saved only after all assets are added and the incomplete
                    // asset, status and percentage are recomputed.
                    await workOrderRepository.UpdateAsync(updatedWO);

                    #endregion

                }
                else
                {

                    // The online path posts every selected asset id in one request.
                    updatedWO = await apiService.PostAsync<WorkOrderVM>($"/api/mobile/workOrders/{WOID}/woasset", jsonData);

                }

                return updatedWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the asset update keyed by WOAssetID and replaces the asset in the local copy. The
        /// caller saves the result. Returns null when the work order is not stored locally.
        /// </summary>
        private async Task<WorkOrderVM> OL_UpdateWorkOrderAsset(WorkOrderAssetVM woAsset)
        {
            try
            {
                /* Grab WO from local db*/
                var currentWO = await OL_GetWorkOrder(woAsset.WOID);

                if (currentWO != null)
                {

                    #region Queue Entry for Updating WO-Asset
                    // The whole asset is serialized as the PUT body, so the queued request replays
                    // the full edited asset.
                    await queueRepository.SaveToQueue(woAsset.WOID, "WorkOrder", "Put", "/api/mobile/workorders/woasset", ProcessType.ASSET_UPDATE, woAsset.WOAssetID, null, JsonConvert.SerializeObject(woAsset));

                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                    // Removing by id and appending moves the edited asset to the end of the list.
                    // OL_AssetCompleteUpdateWOVM then recomputes the incomplete asset from the new
                    // order.
                    var assets = currentWO.WorkOrderAssets.Where(t => t.WOAssetID != woAsset.WOAssetID).ToList();

                    assets.Add(woAsset);

                    currentWO.WorkOrderAssets = assets;
                    #endregion

                    /* Update Details */
                    currentWO = await OL_AssetCompleteUpdateWOVM(currentWO);
                    
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues a new labour resource and adds it to the local copy with the queue-issued
        /// WOResourceID. The caller saves the result.
        /// </summary>
        private async Task<WorkOrderVM> OL_CreateWOResource(WorkOrderResourceVM selectedResource)
        {
            try
            {
                /* Grab WO from local db*/
                var currentWO = await OL_GetWorkOrder(selectedResource.WOID);

                if (currentWO != null)
                {
                    // When there is no concrete resource (null or 0) but a role is set, the role
                    // name is shown as the resource name.
                    if (selectedResource.ResourceID == null || selectedResource.ResourceID == 0)
                    {
                        if (selectedResource.ResourceRoleID != null && selectedResource.ResourceRoleID > 0)
                        {
                            selectedResource.ResourceName = selectedResource.ResourceRole;
                        }
                    }

                    #region Queue Entry for Updating Resource in WO
                    // The id returned by the queue stands in as WOResourceID until the queued
                    // request is processed.
                    var WOResourceID = await queueRepository.SaveToQueue(selectedResource.WOID, "WorkOrder", "Post", "/api/mobile/workOrders/woresource", ProcessType.RESOURCE_ADD, null, null, JsonConvert.SerializeObject(selectedResource));

                    selectedResource.WOResourceID = WOResourceID;
                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                    // Actual units are used when positive, otherwise estimated units, otherwise 0.
                    // For example, UnitCost 25 with Units 0 and EstimatedUnits 4 gives 100, and
                    // with Units 2 gives 50.
                    selectedResource.TotalCost = selectedResource.UnitCost * (selectedResource.Units > 0 ? selectedResource.Units : (selectedResource.EstimatedUnits ?? 0)); ;
                    currentWO.WorkOrderResource.Add(selectedResource);
                    #endregion
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues each selected part separately, adds it to the local work order and lowers the
        /// local available quantity. The caller saves the work order.
        /// </summary>
        private async Task<WorkOrderVM> OL_CreateMaterialResource(List<MaterialResourceVM> selectedParts, int WOID, bool createPO)
        {
            try
            {
                /* Grab WO from local db*/
                var currentWO = await OL_GetWorkOrder(WOID);

                if (currentWO != null)
                {
                    foreach (var part in selectedParts)
                    {
                        // Non-stock parts take their display name and number from the NS fields.
                        if (part.IsNonStockPart)
                        {
                            part.PartName = part.NSPartName;
                            part.PartNumber = part.NSPartNumber;
                        }

                        part.WOID = WOID;
                        // The endpoint takes a list, so each part is queued as a one-element list.
                        var jsonData = new List<MaterialResourceVM>();

                        part.ResourceDate = DateTime.UtcNow;

                        jsonData.Add(part);

                        // The URL keeps the literal "{WOID}" text with createPO appended as "True"
                        // or "False". The work order id is passed as the first argument.
                        var WOResourceID = await queueRepository.SaveToQueue(WOID, "WorkOrder", "Post", "/api/mobile/workorders/{WOID}/MaterialResource/" + createPO, ProcessType.PART_ADD, null, null, JsonConvert.SerializeObject(jsonData));
                        part.WOResourceID = WOResourceID;

                        // Only estimated units count offline. For example, 3 units at a unit cost
                        // of 12.5 give 37.5, and null estimated units give 0.
                        part.TotalCost = (part.EstimatedUnits ?? 0) * part.UnitCost;

                        currentWO.WorkOrderMaterial.Add(part);

                        #region Update PartsDetail in Local DB
                        // The warehouse's stored available quantity is adjusted by the estimated
                        // units so that later offline selections see the reduced stock.
                        await warehouseRepository.OL_UpdatePartAvailQty(part.PartsDetailID, part.EstimatedUnits ?? 0);
                        #endregion
                    }
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends a comment to the stored work order and saves it. No queue entry is written here.
        /// Returns false when the work order is not stored locally.
        /// </summary>
        public async Task<bool> OL_AddComment(CommentsVM comment)
        {
            try
            {
                /* Grab WO from local db*/
                var currentWO = await OL_GetWorkOrder(comment.EntityId);
                // comment.EntityId is used as the work order id.
                if (currentWO == null)
                {
                    return false;
                }

                // The comments are copied into a new list before adding, and the list is then
                // assigned back to the work order.
                var wOComments = currentWO.WOComments.ToList();

                #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                wOComments.Add(comment);
                currentWO.WOComments = wOComments;
                #endregion

                #region Update WO in Local DB

                await workOrderRepository.UpdateAsync(currentWO);
                #endregion

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies service-request changes onto the locally stored work order. Only the local store
        /// is written; nothing is queued.
        /// </summary>
        public async Task OL_UpdateWOonSR(ServiceRequestVM srVM)
        {
            try
            {
                // A WOID of 0 or less means no work order is linked, so there is nothing to
                // update.
                if (srVM.WOID > 0)
                {
                    #region Update WO only when SR is already tagged on. 
                    var workOrder = await workOrderRepository.GetAsync(srVM.WOID);

                    if (workOrder != null)
                    {
                        // The work order must already carry both an SRID and a ServiceRequest
                        // object. Otherwise it is left untouched.
                        if (workOrder.SRID != null && workOrder.ServiceRequest != null)
                        {
                            workOrder.ServiceRequest.SRDescription = srVM.SRDescription;
                            workOrder.ServiceRequest.SRStatus = srVM.SRStatusValue;

                            // srVM.SRStatus is the option key used for the colour lookup, while
                            // the display text comes from SRStatusValue.
                            var status = await lookupService.GetOption(srVM.SRStatus, "SRStatus");
                            if (status != null)
                            {
                                workOrder.ServiceRequest.SRStatusColor = status.Color;
                            }

                            /* Update WO */
                            await workOrderRepository.UpdateAsync(workOrder);

                        }
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues a new misc cost and adds it to the local copy. The caller saves it. EntityID is
        /// used as the work order id.
        /// </summary>
        private async Task<WorkOrderVM> OL_CreateWOMiscCost(MiscCostVM woMiscCost)
        {
            try
            {
                /* Grab WO from local db*/
                var currentWO = await OL_GetWorkOrder(woMiscCost.EntityID);

                if (currentWO != null)
                {
                    #region Queue Entry for Updating Resource in WO
                    // The queue-issued id becomes the local MiscCostID.
                    var WOMiscCostID = await queueRepository.SaveToQueue(woMiscCost.EntityID, "WorkOrder", "Post", "/api/mobile/workorders/womisccost", ProcessType.MISCCOST_ADD, null, null, JsonConvert.SerializeObject(woMiscCost));

                    woMiscCost.MiscCostID = WOMiscCostID;
                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                    currentWO.WorkOrderMiscCost.Add(woMiscCost);
                    #endregion
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the complete-all request and sets every checklist item to the requested value.
        /// The caller saves the work order.
        /// </summary>
        private async Task<WorkOrderVM> OL_CompleteWOChecklists(int WOID, CompleteAllChecklistVM completeAllVM)
        {
            try
            {
                var currentWO = await OL_GetWorkOrder(WOID);

                if (currentWO != null)
                {
                    // A work order with no checklist items gets no queue entry.
                    if (currentWO.WorkOrderCheckList != null && currentWO.WorkOrderCheckList.Any())
                    {
                        await queueRepository.SaveToQueue(WOID, "WorkOrder", "Put", "/api/mobile/workOrders/CompleteWOChecklist/{WOID}", ProcessType.CHECKLIST_COMPLETE, null, null, JsonConvert.SerializeObject(completeAllVM));

                        /* Only complete All Checklist to be Managed on Offline side */
                        foreach (var checklist in currentWO.WorkOrderCheckList)
                        {
                            // The same value is copied to every item, so a false value clears all
                            // of them.
                            checklist.CheckListCheck1 = completeAllVM.CheckListCheck1;
                        }
                    }


                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues an empty-bodied request and marks every asset on the local copy complete. Returns
        /// null when the work order is not stored locally.
        /// </summary>
        private async Task<WorkOrderVM> OL_UpdateWOAssetStatus(int WOID)
        {
            try
            {
                var currentWO = await OL_GetWorkOrder(WOID);

                if (currentWO != null)
                {

                    #region Queue Entry
                    // The URL keeps the literal "{WOID}" text, and the work order id is the first
                    // argument. The body is empty.
                    await queueRepository.SaveToQueue(WOID, "WorkOrder", "Put", "/api/mobile/workorders/{WOID}/WOAsset/SetIsComplete", ProcessType.ASSET_COMPLETE, null, null, "");


                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset
                    // Every asset gets the same UTC completion time, including assets that were
                    // already complete.
                    foreach (var woAsset in currentWO.WorkOrderAssets)
                    {
                        woAsset.IsComplete = true;
                        woAsset.CompletionDate = DateTime.UtcNow;
                    }

                    #endregion

                    /* Update Details */
                    currentWO = await OL_AssetCompleteUpdateWOVM(currentWO);
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks a single asset complete in the local copy, after queuing a request keyed by
        /// woAssetID.
        /// </summary>
        private async Task<WorkOrderVM> OL_MarkWOAssetComplete(int woID, int woAssetID)
        {
            try
            {
                var currentWO = await OL_GetWorkOrder(woID);

                if (currentWO != null)
                {

                    #region Queue Entry
                    // The doubled braces in the interpolated string produce the literal text
                    // "{WOID}" and "{WOAssetID}". The ids themselves go in as separate arguments.
                    await queueRepository.SaveToQueue(woID, "WorkOrder", "Put", $"/api/mobile/workorders/{{WOID}}/WOAsset/SetAssetComplete/{{WOAssetID}}", ProcessType.ASSET_COMPLETE, woAssetID, null, "");

                    #endregion

                    #region Relpace WO AssetVM. Remove Old & Assign Updated WOAsset

                    // Stops at the first asset with a matching id. An id with no match leaves
                    // every asset unchanged.
                    foreach (var woAsset in currentWO.WorkOrderAssets)
                    {
                        if (woAsset.WOAssetID == woAssetID)
                        {
                            woAsset.IsComplete = true;
                            woAsset.CompletionDate = DateTime.UtcNow;
                            break;

                        }
                    }
                    #endregion

                    /* Update Details */
                    currentWO = await OL_AssetCompleteUpdateWOVM(currentWO);
                }

                return currentWO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Offline Utility
        /// <summary>
        /// Recomputes the fields that depend on asset completion: the first incomplete asset, an
        /// optional automatic status, and the percentage.
        /// </summary>
        private async Task<WorkOrderVM> OL_AssetCompleteUpdateWOVM(WorkOrderVM workOrder)
        {
            try
            {
                // The field is cleared first so that a work order whose assets are now all
                // complete does not keep an old value.
                workOrder.IncompleteAsset = null;

                // Any IsComplete value other than true counts as incomplete, including null.
                if (workOrder.WorkOrderAssets.Any(t => t.IsComplete != true))
                {
                    workOrder.IncompleteAsset = workOrder.WorkOrderAssets.FirstOrDefault(t => t.IsComplete != true);
                }
                else
                {
                    // This branch also runs when there are no assets at all. The option is
                    // compared with the exact string "True", so "true" does not match.
                    if (lookupService.GetCompanyOption("AssetPreceedsTask").Equals("True"))
                    {
                        string statusAfterComplete = lookupService.GetCompanyOption("StatusAfterAssetComplete");

                        if (!string.IsNullOrEmpty(statusAfterComplete))
                        {
                            var woStatus = await lookupService.GetOption(statusAfterComplete, "WOStatus");

                            if (woStatus != null)
                            {
                                // The configured status option replaces the status id, text and
                                // colour together.
                                workOrder.WOStatus = woStatus.OptionID;
                                workOrder.WOStatusValue = woStatus.Text;
                                workOrder.WOStatusColor = woStatus.Color;
                            }

                        }

                    }
                }

                // Recomputed last so the percentage reflects the asset changes made by the caller.
                workOrder.PercentComplete = CalculatePercentComplete(workOrder);

                return workOrder;
            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion
        #endregion

        #region Local Sqlite Call
        /// <summary>
        /// Synchronous read of the recent list that GetWorkOrder maintains through
        /// SetRecentWorkOrder.
        /// </summary>
        public List<WorkOrderListVM> FetchRecentWorkOrders()
        {
            try
            {
                return workOrderRepository.GetRecentWorkOrders();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
