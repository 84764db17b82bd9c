/*
 * Handles service requests for the mobile app, choosing per call between the REST API under
 * /api/mobile/serviceRequests and a local store when Config.IS_OFFLINE is set. Offline writes go
 * through the OL_ methods: the intended API call is saved with QueueRepository first,
 * OL_SetServiceRequestDetails then fills domain, status and priority fields from lookups, and the
 * result is written to ServiceRequestRepository. Several calls, such as customer, misc cost,
 * deletion and chaining, reach the API whatever the flag says, and some online results are copied
 * back into the repository. Paged list results get an applied-filter dictionary from
 * BuildSelectedFilters and AddAppliedFilter, and GetServiceRequest and DeleteServiceRequest keep
 * the repository's recent-request list current.
 */
using WelveVo.Entities;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Services
{
    /// <summary>
    /// Reached mainly through Instance; it holds no per-request state of its own beyond the four
    /// service and repository references taken at construction.
    /// </summary>
    public class ServiceRequestService
    {
        /// <summary>
        /// Backing field for the lazily created shared instance; it stays null until Instance is
        /// first read.
        /// </summary>
        private static ServiceRequestService _Instance;

        public static ServiceRequestService Instance
        {
            get
            {
                // The instance is created on the first read and the same object is handed back on
                // every later read through this property.
                if (_Instance == null)
                {
                    _Instance = new ServiceRequestService();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// The four dependencies are the shared instances of the API client, the local
        /// service-request store, the lookup options and the offline queue, captured once in the
        /// constructor.
        /// </summary>
        private ApiService apiService;
        private ServiceRequestRepository serviceRequestRepository;
        private LookupService lookupService;
        private QueueRepository queueRepository;

        /// <summary>
        /// Takes the dependencies from their own Instance properties, so a second instance built
        /// with new shares the same underlying services and store.
        /// </summary>
        public ServiceRequestService()
        {
            this.apiService = ApiService.Instance;
            this.serviceRequestRepository = ServiceRequestRepository.Instance;
            this.lookupService = LookupService.Instance;
            this.queueRepository = QueueRepository.Instance;
        }

        /// <summary>
        /// Prepares the local service-request tables through the repository; the offline paths read
        /// and write those tables.
        /// </summary>
        public async Task Init()
        {
            try
            {
                await serviceRequestRepository.InitTables();
            }
            catch (Exception)
            {
                // The bare throw rethrows the caught exception with its stack trace intact; the
                // same pattern recurs in most methods here, so callers see the failure from the
                // API or repository unchanged.
                throw;
            }
        }

        #region PAGED_LIST
        /// <summary>
        /// Returns one page of list rows plus the filters that page was built with. Offline, the
        /// page comes from the repository filtered by searchFilter; online, the request is posted
        /// to the phone list endpoint.
        /// </summary>
        public async Task<DataSourceResult> FetchPagedServiceRequests(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "", bool isUserIdRequired = false)
        {
            try
            {
                var result = new DataSourceResult();

                if (Config.IS_OFFLINE)
                {
                    // Any sortDir other than "asc" sorts descending, so "desc", "" or "ASC" all
                    // give ListSortDirection.Descending.
                    request.Sort = new SortDescriptor()
                    {
                        Member = sortBy,
                        SortDirection = (sortDir == "asc") ? ListSortDirection.Ascending : ListSortDirection.Descending
                    };
                    var serviceRequestList = await serviceRequestRepository.FetchAsync(request, searchFilter);
                    // Offline the search text is passed to BuildSelectedFilters, so the result
                    // also carries a "Search" entry when searchFilter is not blank.
                    return BuildSelectedFilters(request, searchFilter, serviceRequestList);
                }
                else
                {
                    var data = JsonConvert.SerializeObject(request);
                    // Sort column, direction and isUserIdRequired travel in the query string;
                    // bool.ToString() writes the flag as "True" or "False". The paging and filter
                    // request itself is the JSON body.
                    result = await apiService.PostAsync<DataSourceResult>($"/api/mobile/ServiceRequests/Phone/PagedList?sortBy={sortBy}&sortDirection={sortDir}&isUserIdRequired={isUserIdRequired.ToString()}", data);

                    // result.Data comes back untyped from the generic DataSourceResult, so it is
                    // serialized and read again to turn each row into a ServiceRequestListVM.
                    IEnumerable<ServiceRequestListVM> items = JsonConvert.DeserializeObject<IEnumerable<ServiceRequestListVM>>(JsonConvert.SerializeObject(result.Data));

                    // An empty search string is passed here, so the online result carries only the
                    // custom filters and no "Search" entry. The call adds to result and may also
                    // fill in FilterName and FilterType on the request's filter items.
                    BuildSelectedFilters(request, string.Empty, result);

                    // Replaces the untyped rows with the typed list built above.
                    result.Data = items.ToList();
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads service requests page by page into the local store. The first call works out
        /// how many pages exist and fetches the remaining ones by calling itself with
        /// isFirstRequest false, which stops those calls from starting their own loops.
        /// </summary>
        public async Task LoadPagedSRs(DataSourceRequest request, bool isFirstRequest, bool isSearchApplied = false)
        {
            try
            {
                // Overwrites whatever sort the caller set, so every page is requested newest
                // SRDate first and pages line up across the recursive calls.
                request.Sort = new SortDescriptor()
                {
                    Member = "SRDate",
                    SortDirection = ListSortDirection.Descending
                };
                var data = JsonConvert.SerializeObject(request);
                // isSearchApplied goes into the path as "True" or "False"; the reply is typed
                // directly as ServiceRequestVM rows, so no JSON round trip is needed.
                var datasourceResult = await apiService.PostAsync<DataSourceResultVM<ServiceRequestVM>>($"/api/mobile/serviceRequests/PagedList/{isSearchApplied.ToString()}", data);
                // A null reply or a Total of zero stores nothing and fetches no further pages.
                if (datasourceResult != null && datasourceResult.Total > 0)
                {
                    // Each page is saved as soon as it arrives, before the next page is requested.
                    await serviceRequestRepository.SaveReloadedSRList(datasourceResult.Data);

                    if (isFirstRequest)
                    {
                        // Page count is Total divided by PageSize, rounded up: Total 45 and
                        // PageSize 20 give quotient 2 and remainder 5, so one extra page makes 3.
                        var remainder = (datasourceResult.Total % request.PageSize);
                        var quotient = (datasourceResult.Total / request.PageSize);
                        var additionalPage = (remainder == 0) ? 0 : 1;
                        var woPageCount = quotient + additionalPage;
                        // The loop starts at page 2, so the page the first call loaded stands as
                        // page 1; pages are fetched one after another, not in parallel.
                        for (var page = 2; page <= woPageCount; page++)
                        {
                            // request.Page is changed in place, so after the loop the caller's
                            // request object holds the last page number.
                            request.Page = page;
                            await LoadPagedSRs(request, false, isSearchApplied);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        public async Task<AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                var autoNumber = new AutoNumberFormatVM();
                if (!Config.IS_OFFLINE)
                {
                    autoNumber = await apiService.GetAsync<AutoNumberFormatVM>($"/api/mobile/serviceRequests/nextNumber");
                }
                else
                {
                    var rand = new Random();
                    // Random.Next excludes its upper bound, so the suffix is a three-digit number
                    // from 100 to 998, for example "Offline-417".
                    autoNumber.NextID = $"Offline-{rand.Next(100, 999)}";
                    autoNumber.IsLocked = true;
                    autoNumber.AutoGenerate = true;
                }
                return autoNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads one request from the repository when offline or from the API otherwise. A found
        /// request is also recorded in the repository's recent list; resetPosition is passed
        /// through to SetRecentServiceRequest.
        /// </summary>
        public async Task<ServiceRequestVM> GetServiceRequest(int SRID, bool resetPosition = true)
        {
            try
            {
                ServiceRequestVM serviceRequest;

                if (Config.IS_OFFLINE)
                    serviceRequest = await serviceRequestRepository.GetAsync(SRID);
                else
                    serviceRequest = await apiService.GetAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{SRID}");

                // A null reply or one with SRID 0 is returned as is and does not touch the recent
                // list.
                if (serviceRequest != null && serviceRequest.SRID != 0)
                {
                    // The full view model is reduced to its list-row form by the mapper before it
                    // is stored as recent.
                    serviceRequestRepository.SetRecentServiceRequest(ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestLisVM(serviceRequest), resetPosition: resetPosition);
                }
                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the request is queued and stored locally by OL_CreateServiceRequest; online, it
        /// is posted and the server's copy is returned.
        /// </summary>
        public async Task<ServiceRequestVM> CreateServiceRequest(ServiceRequestVM serviceRequestVM)
        {
            var serviceRequest = new ServiceRequestVM();
            try
            {                
                if (Config.IS_OFFLINE)
                {
                    serviceRequest = await OL_CreateServiceRequest(serviceRequestVM);
                }
                else
                {
                    var content = JsonConvert.SerializeObject(serviceRequestVM);
                    serviceRequest = await apiService.PostAsync<ServiceRequestVM>("/api/mobile/serviceRequests", content);

                    // Notifications are started on a thread-pool task that is discarded rather
                    // than awaited, so this method returns without waiting for them and their
                    // exceptions do not reach this catch.
                    _ = Task.Run(async () => await TriggerNotifications(serviceRequest.SRID));
                }

                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Saves changes to an existing request, offline through the queue and local store or
        /// online with a PUT.
        /// </summary>
        public async Task<ServiceRequestVM> UpdateServiceRequest(ServiceRequestVM serviceRequestVM)
        {
            var serviceRequest = new ServiceRequestVM();
            try
            {
                ServiceRequestVM result;
                if (Config.IS_OFFLINE)
                {
                    // Offline, the stored copy is read first so that comments held locally can be
                    // compared with the incoming ones.
                    var sr = await OL_GetServiceRequest(serviceRequestVM.SRID);
                    // When the stored copy has more comments, its list replaces the incoming one.
                    // With 3 stored and 2 incoming, the 3 stored are kept; with equal counts the
                    // incoming list wins.
                    if (sr.SRComments.Count() > serviceRequestVM.SRComments.Count())
                        serviceRequestVM.SRComments = sr.SRComments;

                    // isWOInProgress is false here, so the queued entry is an UPDATE rather than
                    // WO_FROM_SR.
                    result = await OL_UpdateServiceRequest(serviceRequestVM, isWOInProgress: false);
                    serviceRequest = result;
                }
                else
                {
                    var content = JsonConvert.SerializeObject(serviceRequestVM);
                    result = await apiService.PutAsync<ServiceRequestVM>("/api/mobile/serviceRequests", content);
                    serviceRequest = result;

                    // OldEntity from the server's reply is sent with the notification call; the
                    // task is started and not awaited, as in CreateServiceRequest.
                    _ = Task.Run(async () => await TriggerNotifications(serviceRequest.SRID, serviceRequest.OldEntity));

                    if (string.IsNullOrEmpty(serviceRequest.ErrorMessage) && serviceRequest.WOID != 0)
                    {
                        var woService = WorkOrderService.Instance;
                    }
                }

                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Asks the API whether the request may be deleted; there is no offline path, and it has no
        /// catch block of its own.
        /// </summary>
        public async Task<bool> CanDeleteServiceRequest(int SRID)
        {
            return await apiService.GetAsync<bool>($"/api/mobile/serviceRequests/CanDelete/{SRID}");
        }
        /// <summary>
        /// Deletes on the server only; the recent list loses the entry only when the API reports
        /// true, and a false reply leaves it in place.
        /// </summary>
        public async Task<bool> DeleteServiceRequest(int SRID)
        {
            try
            {
                var result = await apiService.DeleteAsync<bool>($"/api/mobile/serviceRequests/{SRID}");

                if (result)
                {
                    serviceRequestRepository.DeleteRecentServiceRequest(SRID);
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts oldEntity as the request body; creates pass nothing, so the body is the default
        /// empty string.
        /// </summary>
        public async Task TriggerNotifications(int SRID, string oldEntity = "")
        {
            try
            {
                await apiService.PostAsync<string>($"/api/mobile/serviceRequests/FireNotifications/{SRID}", oldEntity);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the next customer number from the API; unlike GetNextNumber there is no offline
        /// placeholder.
        /// </summary>
        public async Task<AutoNumberFormatVM> GetCustomerNextNumber()
        {
            try
            {
                return await apiService.GetAsync<AutoNumberFormatVM>($"/api/mobile/serviceRequests/Customer/nextNumber");
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the new customer and its link to the request together as one CreateCustomerVM
        /// body, and returns the request as the server now has it.
        /// </summary>
        public async Task<ServiceRequestVM> CreateSRCustomer(int SRID, SRCustomerVM srCustomer, CustomerVM customer)
        {
            try
            {
                var data = new CreateCustomerVM()
                {
                    Customer = customer,
                    SRCustomer = srCustomer
                };

                var content = JsonConvert.SerializeObject(data);
                return await apiService.PostAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{SRID}/Customer", content);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The customer link is addressed by SRCustomerID in the path, and the server's updated
        /// request is returned.
        /// </summary>
        public async Task<ServiceRequestVM> UpdateSRCustomer(int SRCustomerID, SRCustomerVM customer)
        {
            try
            {
                var content = JsonConvert.SerializeObject(customer);
                return await apiService.PutAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/Customer/{SRCustomerID}", content);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the paging and filter request and returns the customers as a new list.
        /// </summary>
        public async Task<List<CustomerVM>> GetCustomers(DataSourceRequest dataSourceRequest)
        {
            try
            {
                var data = JsonConvert.SerializeObject(dataSourceRequest);
                var customers = await apiService.PostAsync<List<CustomerVM>>($"/api/mobile/ServiceRequests/Customers", data);
                return customers.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The API answers the detach with the updated request, which is written into the local
        /// store so the cached copy no longer shows the customer.
        /// </summary>
        public async Task DetachCustomer(int SRCustomerID)
        {
            try
            {
                var serviceRequest = await apiService.DeleteAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/Customer/{SRCustomerID}");
                await serviceRequestRepository.UpdateAsync(serviceRequest);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, OL_CreateSRResource adds the resource to the request in memory and queues the
        /// call, and the changed request is then written to the store here; online, it is posted
        /// under the request's SRID.
        /// </summary>
        public async Task<ServiceRequestVM> CreateSRResource(ServiceRequestResourceVM resource)
        {
            try
            {
                var serviceRequest = new ServiceRequestVM();
                if (Config.IS_OFFLINE)
                {
                    serviceRequest = await OL_CreateSRResource(resource);
                    await serviceRequestRepository.UpdateAsync(serviceRequest);
                }
                else
                {
                    var content = JsonConvert.SerializeObject(resource);
                    serviceRequest = await apiService.PostAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{resource.SRID}/SRResource", content);
                }

                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Follows CreateSRResource, but replaces an existing resource: offline through
        /// OL_UpdateSRResource and a store update, online with a PUT.
        /// </summary>
        public async Task<ServiceRequestVM> UpdateSRResource(ServiceRequestResourceVM resource)
        {
            try
            {
                var serviceRequest = new ServiceRequestVM();
                if (Config.IS_OFFLINE)
                {
                    serviceRequest = await OL_UpdateSRResource(resource);
                    await serviceRequestRepository.UpdateAsync(serviceRequest);
                }
                else
                {
                    var content = JsonConvert.SerializeObject(resource);
                    serviceRequest = await apiService.PutAsync<ServiceRequestVM>("/api/mobile/serviceRequests/SRResource", content);
                }

                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes a resource on the server only and returns the request as the server now has it.
        /// </summary>
        public async Task<ServiceRequestVM> DeleteSRResource(int SRResourceID)
        {
            try
            {
                return await apiService.DeleteAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/SRResource/{SRResourceID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// API only; the request returned by the server is not used or stored.
        /// </summary>
        public async Task UpdateSRMiscCost(MiscCostVM miscCost)
        {
            try
            {
                var content = JsonConvert.SerializeObject(miscCost);
                await apiService.PutAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/SRMiscCost", content);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// API only, like UpdateSRMiscCost; the server's reply is discarded.
        /// </summary>
        public async Task CreateSRMiscCost(MiscCostVM miscCost)
        {
            try
            {
                var content = JsonConvert.SerializeObject(miscCost);
                await apiService.PostAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/SRMiscCost", content);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Enumerable.Sum over nullable values skips nulls and gives 0 for an empty list, so .Value
        /// is read from a non-null sum. Math.Round uses banker's rounding, and "F" formats with the
        /// culture's default decimals: 3.333 and 1 give 4.333, rounded to 4.33, shown as "4.33"
        /// under a two-decimal culture.
        /// </summary>
        public string GetMiscTotalCost(IEnumerable<MiscCostVM> items)
        {
            return Math.Round(items.Sum(x => x.MiscTotalCost).Value, 2).ToString("F");
        }
        /// <summary>
        /// Both the request and the misc cost ids go in the path; there is no offline path, and the
        /// reply is not used.
        /// </summary>
        public async Task DeleteSRMiscCost(int SRID, int SRMiscCostID)
        {
            try
            {
                await apiService.DeleteAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{SRID}/SRMiscCost/{SRMiscCostID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, a work order is built from the stored request by OL_GetSRWorkOrder; online, the
        /// server's work-order detail for the request is returned.
        /// </summary>
        public async Task<WorkOrderVM> GetSRWorkOrderDetail(int SRID)
        {
            try
            {
                if (Config.IS_OFFLINE)
                {
                    return await OL_GetSRWorkOrder(SRID);
                }

                return await apiService.GetAsync<WorkOrderVM>($"/api/mobile/serviceRequests/{SRID}/SRWordOrderDetail");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the given request into the local store without contacting the API.
        /// </summary>
        public async Task RefreshServiceRequest(ServiceRequestVM serviceRequestVM)
        {
            await serviceRequestRepository.SaveReloadedSR(serviceRequestVM);
        }
        /// <summary>
        /// Unlike GetServiceRequest, this does not touch the recent list. Online, a non-null reply
        /// is also cached locally so later offline reads see it.
        /// </summary>
        public async Task<ServiceRequestVM> ReloadServiceRequest(int SRID)
        {
            try
            {
                ServiceRequestVM serviceRequest;
                if (Config.IS_OFFLINE)
                {
                    serviceRequest = await serviceRequestRepository.GetAsync(SRID);
                }
                else
                {
                    serviceRequest = await apiService.GetAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{SRID}");
                    if (serviceRequest != null)
                        await serviceRequestRepository.SaveReloadedSR(serviceRequest);
                }
                return serviceRequest;
            }
            catch (Exception)
            {
                throw;
            }
        }
		
		
        /// <summary>
        /// The link is made by a PUT with an empty JSON object body. The request is then read again
        /// through GetServiceRequest, which refreshes its entry in the recent list with
        /// resetPosition true.
        /// </summary>
        public async Task LinkWorkOrder(int SRID, int WOID)
        {
            try
            {
                var result = await apiService.PutAsync<string>($"/api/mobile/serviceRequests/{SRID}/LinkWorkOrder/{WOID}", "{}");
                var serviceRequest = await GetServiceRequest(SRID);
                serviceRequest.WOID = WOID;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns only the id of the last request in the chain that starts from srID, as reported
        /// by the API.
        /// </summary>
        public async Task<int> GetLastChainedServiceRequest(int srID)
        {
            try
            {
                return await apiService.GetAsync<int>($"/api/mobile/serviceRequests/LastChainedSR/{srID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Chains currentSRID onto linkSRID on the server through a GET call and returns the
        /// server's view of the request.
        /// </summary>
        public async Task<ServiceRequestVM> AddChainedServiceRequest(int linkSRID, int currentSRID)
        {
            try
            {
                return await apiService.GetAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/{linkSRID}/AddChainedServiceRequests/{currentSRID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Moves currentSRID under linkSRID on the server, again through a GET, and returns the
        /// resulting request.
        /// </summary>
        public async Task<ServiceRequestVM> ReparentServiceRequest(int linkSRID, int currentSRID)
        {
            try
            {
                return await apiService.GetAsync<ServiceRequestVM>($"/api/mobile/serviceRequests/ReparentServiceRequest/{linkSRID}/{currentSRID}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists requests that can be linked to currentSRID, or to a work order when isLinkToWO is
        /// true; sort column, direction and the flag go in the path.
        /// </summary>
        public async Task<DataSourceResult> LoadLinkedSR(DataSourceRequest request, int currentSRID = 0, bool isLinkToWO = false)
        {
            try
            {
                // A missing sort gives "asc" on "SRDate"; a sort that is present gives its Member
                // and "desc" only for Descending, otherwise "asc".
                string sortDir = (request.Sort != null && request.Sort.SortDirection == ListSortDirection.Descending) ? "desc" : "asc";
                string sortBy = request.Sort != null ? request.Sort.Member : "SRDate";
                var data = JsonConvert.SerializeObject(request);

                var result = await apiService.PostAsync<DataSourceResult>($"/api/mobile/serviceRequests/LinkedSRList/{currentSRID}/{sortBy}/{sortDir}/{isLinkToWO.ToString()}", data);

                // The rows are round-tripped through JSON to turn them into LinkedSRListVM, as in
                // FetchPagedServiceRequests; no applied filters are built here.
                IEnumerable<LinkedSRListVM> items = JsonConvert.DeserializeObject<IEnumerable<LinkedSRListVM>>(JsonConvert.SerializeObject(result.Data));
                result.Data = items.ToList();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Reads the locally stored request; it returns whatever the repository gives back, null
        /// included.
        /// </summary>
        private async Task<ServiceRequestVM> OL_GetServiceRequest(int SRID)
        {
            try
            {
                return await serviceRequestRepository.GetAsync(SRID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// serviceRequest and serviceRequestVM refer to the same object, so setting SRID through
        /// one is seen through the other. The queue payload is serialized before the id is set and
        /// with a null entity id, and the number SaveToQueue returns becomes the local SRID.
        /// </summary>
        public async Task<ServiceRequestVM> OL_CreateServiceRequest(ServiceRequestVM serviceRequestVM)
        {
            try
            {
                var serviceRequest = serviceRequestVM;

                var srID = await queueRepository.SaveToQueue(null, "ServiceRequest", "Post", "/api/mobile/serviceRequests", processType: ProcessType.ADD, apiData: JsonConvert.SerializeObject(serviceRequestVM));
                serviceRequest.SRID = srID;
                // Lookup-derived fields are filled in before CreateAsync, so the stored row
                // carries status and priority colours and text.
                serviceRequestVM = await OL_SetServiceRequestDetails(serviceRequestVM);

                await serviceRequestRepository.CreateAsync(serviceRequestVM);
                return serviceRequestVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues a PUT for the request, then writes the enriched copy into the local store and
        /// returns it.
        /// </summary>
        public async Task<ServiceRequestVM> OL_UpdateServiceRequest(ServiceRequestVM serviceRequestVM, bool isWOInProgress = false)
        {
            try
            {
                var data = JsonConvert.SerializeObject(serviceRequestVM);
                // The payload is serialized before OL_SetServiceRequestDetails runs, so the queued
                // JSON holds the caller's values without the derived colours and status text.
                // isWOInProgress picks WO_FROM_SR instead of UPDATE.
                await queueRepository.SaveToQueue(serviceRequestVM.SRID, "ServiceRequest", "Put", "/api/mobile/serviceRequests", processType: isWOInProgress ? ProcessType.WO_FROM_SR : ProcessType.UPDATE, apiData: data);

                serviceRequestVM = await OL_SetServiceRequestDetails(serviceRequestVM);
                await serviceRequestRepository.UpdateAsync(serviceRequestVM);

                return serviceRequestVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies a work order's description, type, asset name, status and status colour onto the
        /// stored request it belongs to. Nothing changes when the work order has no SRID, the
        /// request is not stored, or the stored request has no WOID above 0.
        /// </summary>
        public async Task OL_UpdateSROnWO(WorkOrderVM workOrder)
        {
            try
            {
                if (workOrder.SRID.HasValue)
                {
                    var serviceRequest = await serviceRequestRepository.GetAsync(workOrder.SRID.Value);
                    if (serviceRequest != null && serviceRequest.WOID > 0)
                    {
                        serviceRequest.WODesc = workOrder.WODescription;
                        serviceRequest.WOType = workOrder.WOType;
                        // A work order with no IncompleteAsset gives an empty asset name rather
                        // than keeping the previous one.
                        serviceRequest.WOAsset = workOrder.IncompleteAsset != null ? workOrder.IncompleteAsset.AssetName : string.Empty;
                        serviceRequest.WOStatus = workOrder.WOStatusValue;

                        var woStatus = await lookupService.GetOption(workOrder.WOStatus, "WOStatus");
                        // When the status option is not found, the request keeps its previous
                        // WOStatusColor while WOStatus is still updated.
                        if (woStatus != null)
                            serviceRequest.WOStatusColor = woStatus.Color;

                        await serviceRequestRepository.UpdateAsync(serviceRequest);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills the fields that normally come from the server. DomainID is read from Preferences
        /// and is 0 when no value was saved, and ResponseTime starts as "0.0".
        /// </summary>
        private async Task<ServiceRequestVM> OL_SetServiceRequestDetails(ServiceRequestVM serviceRequestVM)
        {
            serviceRequestVM.DomainID = Preferences.Get("DomainID", 0);
            serviceRequestVM.ResponseTime = "0.0";

            var srStatus = await lookupService.GetOption(serviceRequestVM.SRStatus, "SRStatus");
            if (srStatus != null)
            {
                serviceRequestVM.SRStatusColor = srStatus.Color;
                serviceRequestVM.SRStatusValue = srStatus.Text;
                // SRStatusInitial takes the first three characters of the option value, so an
                // OptionValue of "Pending" gives "Pen".
                serviceRequestVM.SRStatusInitial = srStatus.OptionValue.Substring(0, 3);
            }

            var srPriorities = lookupService.GetOptions("SRPriority");
            if (srPriorities != null && !string.IsNullOrEmpty(serviceRequestVM.SRPriority))
            {
                // SRPriority may hold either an option id or its display text, so an option
                // matches on either; the first match wins, and no match leaves the priority colour
                // and text unchanged.
                var priority = srPriorities.Where(priority => priority.OptionID.Equals(serviceRequestVM.SRPriority) || priority.Text.Equals(serviceRequestVM.SRPriority)).FirstOrDefault();
                if (priority != null)
                {
                    serviceRequestVM.SRPriorityColor = priority.Color;
                    serviceRequestVM.SRPriorityValue = priority.Text;
                }
            }

            // Only requests linked to a work order are handed on to
            // WorkOrderService.OL_UpdateWOonSR.
            if (serviceRequestVM.WOID > 0)
            {
                await WorkOrderService.Instance.OL_UpdateWOonSR(serviceRequestVM);
            }

            return serviceRequestVM;
        }

        /// <summary>
        /// Returns false when the request is not stored locally. Otherwise the comment is appended
        /// to a copy of the list, the copy is assigned back, and the request is saved; no queue
        /// entry is written here.
        /// </summary>
        public async Task<bool> OL_AddComment(CommentsVM comment)
        {
            try
            {
                var serviceRequest = await OL_GetServiceRequest(comment.EntityId);
                if (serviceRequest == null)
                    return false;

                var comments = serviceRequest.SRComments.ToList();
                comments.Add(comment);
                serviceRequest.SRComments = comments;
                await serviceRequestRepository.UpdateAsync(serviceRequest);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the request through GetServiceRequest, which also refreshes its recent-list entry.
        /// The queue entry is saved first and its returned number becomes the resource's
        /// SRResourceID before it is added. A missing request gives null, with nothing queued.
        /// </summary>
        public async Task<ServiceRequestVM> OL_CreateSRResource(ServiceRequestResourceVM resource)
        {
            try
            {
                var currentSR = await GetServiceRequest(resource.SRID);
                if (currentSR != null)
                {
                    var data = JsonConvert.SerializeObject(resource);
                    var srResourceID = await queueRepository.SaveToQueue(resource.SRID, "ServiceRequest", "Post", "/api/mobile/serviceRequests/{SRID}/SRResource", processType: ProcessType.RESOURCE_ADD, apiData: data);
                    resource.SRResourceID = srResourceID;

                    currentSR.SRResource.Add(resource);

                    // A null running total is treated as 0, so a first resource costing 25 leaves
                    // SRResourceTotalCost at 25; a resource with no TotalCost adds 0.
                    if (!currentSR.SRResourceTotalCost.HasValue)
                        currentSR.SRResourceTotalCost = 0;
                    currentSR.SRResourceTotalCost += (resource.TotalCost ?? 0);
                }

                return currentSR;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the update with the resource id as childEntityID, then swaps the resource into
        /// the request in memory; saving is left to the caller, as UpdateSRResource does.
        /// </summary>
        public async Task<ServiceRequestVM> OL_UpdateSRResource(ServiceRequestResourceVM resource)
        {
            try
            {
                var currentSR = await GetServiceRequest(resource.SRID);
                if (currentSR != null)
                {
                    var data = JsonConvert.SerializeObject(resource);
                    await queueRepository.SaveToQueue(resource.SRID, "ServiceRequest", "Put", "/api/mobile/serviceRequests/SRResource", processType: ProcessType.RESOURCE_UPDATE, childEntityID: resource.SRResourceID, apiData: data);

                    var oldResource = currentSR.SRResource.FirstOrDefault(r => r.SRResourceID == resource.SRResourceID);
                    // Every entry with the same SRResourceID is dropped and the new one is
                    // appended, so the edited resource moves to the end of the list.
                    var resources = currentSR.SRResource.Where(r => r.SRResourceID != resource.SRResourceID).Select(r => r).ToList();
                    resources.Add(resource);
                    currentSR.SRResource = resources;

                    if (!currentSR.SRResourceTotalCost.HasValue)
                        currentSR.SRResourceTotalCost = 0;
                    // The total moves by the cost difference: total 100, old cost 30 and new cost
                    // 45 give 115. If no old entry was found, nothing is subtracted.
                    currentSR.SRResourceTotalCost += (resource.TotalCost ?? 0) - (oldResource?.TotalCost ?? 0);
                }

                return currentSR;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a work order from the stored request through the mapper, then adds a work-order
        /// number and, when lookups allow, a main task.
        /// </summary>
        public async Task<WorkOrderVM> OL_GetSRWorkOrder(int SRID)
        {
            try
            {
                var serviceRequest = await serviceRequestRepository.GetAsync(SRID);
                var workOrder = ServiceRequestMappers.Map_ServiceRequestVM_WorkOrderVM(serviceRequest);

                //get WO Number
                var autoNumber = await GetNextNumber();
                // The number comes from GetNextNumber, which gives an "Offline-" placeholder when
                // offline and the server's next number otherwise.
                workOrder.WONumber = autoNumber.NextID;

                //get MainTask
                if (serviceRequest.SRTypeID != null)
                {
                    // The main task is found through the request type's task type; if either
                    // lookup returns null, MainTaskID and MainTask stay as the mapper left them.
                    var taskType = await lookupService.GetTaskType(serviceRequest.SRTypeID.Value);
                    if (taskType != null)
                    {
                        var task = await lookupService.GetTask(taskType.TaskID);
                        if (task != null)
                        {
                            workOrder.MainTaskID = task.TaskID;
                            workOrder.MainTask = task.TaskName;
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
        /// Flattens the request's nested CustomFilters and records each one in
        /// result.AppliedFilter, plus the search text under "Search" when it is not blank; the same
        /// result object is returned.
        /// </summary>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, string searchFilter, DataSourceResult result)
        {
            foreach (var item in request.CustomFilters.SelectMany(s => s.CustomFilters))
            {
                // An item with both FilterName and FilterType is grouped under its type, with its
                // Value as the id and FilterName as the shown text.
                if (!string.IsNullOrWhiteSpace(item.FilterName) && !string.IsNullOrWhiteSpace(item.FilterType))
                {
                    AddAppliedFilter(item.FilterType, item.Value, item.FilterName, result);
                }
                else
                {
                    // Otherwise the first Property becomes the group and Value serves as both id
                    // and text, and both are written back to the item so the next pass takes the
                    // first branch. Property ["SRStatus"] with Value "Open" gives
                    // AppliedFilter["SRStatus"]["Open"] = "Open".
                    AddAppliedFilter(item.Property.First(), item.Value, item.Value, result);
                    item.FilterName = item.Value;
                    item.FilterType = item.Property.First();
                }
            }
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }
            return result;
        }

        /// <summary>
        /// AppliedFilter is a two-level map from filter group to id to shown text. A new group is
        /// created on first use, and a repeated id within a group keeps the text it was first added
        /// with.
        /// </summary>
        public void AddAppliedFilter(string key, string id, string value, DataSourceResult result)
        {
            if (result.AppliedFilter.ContainsKey(key))
            {
                var existingFilter = result.AppliedFilter[key];
                if (!existingFilter.Keys.Contains(id))
                    existingFilter.Add(id, value);
            }
            else
            {
                var filter = new Dictionary<string, string>();
                filter.Add(id, value);
                result.AppliedFilter.Add(key, filter);
            }
        }
        /// <summary>
        /// Returns the repository's recent-request list as it stands, synchronously;
        /// GetServiceRequest adds to it and DeleteServiceRequest removes from it.
        /// </summary>
        public List<ServiceRequestListVM> FetchRecentServiceRequests()
        {
            try
            {
                return serviceRequestRepository.GetRecentServiceRequests();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
