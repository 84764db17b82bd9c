/*
 * Keeps service requests in a local SQLite table, each row carrying the full request serialized in
 * its ServiceRequest column, and keeps a short most-recent list in device preferences as JSON.
 * Every table query is narrowed by the DomainID preference, read at the moment of the call, so
 * rows saved under another domain stay invisible until that preference changes. Reads deserialize
 * the stored payload back into view models. Writes map a view model to a DTO, then either insert
 * it or update the row found by SRID. One shared instance reuses the connection handed out by
 * QuarevikDB.Instance.
 */
using WelveVo.Data;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public class ServiceRequestRepository
    {
        /// <summary>
        /// Created lazily on the first read of Instance and reused after that.
        /// </summary>
        private static ServiceRequestRepository _Instance;

        public QuarevikDB quarevikDB;
        public SQLiteAsyncConnection sqlDatabase;

        public static ServiceRequestRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ServiceRequestRepository();
                }
                return _Instance;
            }
        }
        public ServiceRequestRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();

        }

        /// <summary>
        /// Drops and recreates the ServiceRequestDTO table, which deletes every stored request in
        /// all domains. The table must exist before any other method here queries it.
        /// </summary>
        public async Task InitTables()
        {
            try
            {
                await sqlDatabase.DropTableAsync<ServiceRequestDTO>();

                // Create a table for the ServiceRequestDTO class, using the properties for column names.
                await sqlDatabase.CreateTableAsync<ServiceRequestDTO>();
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers get the SQLite
                // exception unchanged. The catch blocks below do the same.
                throw;
            }
        }

        //Predicate to filter SR by DomainID
        private System.Linq.Expressions.Expression<Func<ServiceRequestDTO, bool>> GetDomainPredicate()
        {
            // Read on each call rather than cached, so a new DomainID takes effect on the next
            // query. If the key is absent the default 0 is used, and only rows with DomainID 0
            // match.
            var domain_id = Preferences.Get("DomainID", 0);
            return a => a.DomainID == domain_id;

        }

        public async Task<ServiceRequestVM> GetAsync(int SRID)
        {
            try
            {
                // Both conditions must hold. A row with the right SRID but another DomainID gives
                // null.
                var serviceRequest = await sqlDatabase.Table<ServiceRequestDTO>().Where(GetDomainPredicate()).Where(a => a.SRID == SRID).FirstOrDefaultAsync();

                if (serviceRequest != null)
                {
                    // The view model comes only from the serialized payload. Unlike FetchAsync,
                    // the row's ID is not copied onto it.
                    return SerializationHelper.Deserialize<ServiceRequestVM>(serviceRequest.ServiceRequest);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DataSourceResult> FetchAsync(DataSourceRequest request, string searchFilter = "")
        {
            try
            {
                var srDTOQuery = sqlDatabase.Table<ServiceRequestDTO>().Where(GetDomainPredicate());

                var defaultFilters = new List<EntityFilterItem>();

                // request.CustomFilters must be non-null. When the caller passes no filters, a
                // group joined by "and" is added that hides requests whose SRStatus is Cancel or
                // Close. Passing any filter of one's own turns this default off.
                if (!request.CustomFilters.Any())
                {
                    defaultFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "SRStatus" },
                        Value = "Cancel",
                        Operator = OperatorComparer.NotEqual
                    });

                    defaultFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "SRStatus" },
                        Value = "Close",
                        Operator = OperatorComparer.NotEqual
                    });
                    request.CustomFilters.Add(new EntityFilter
                    {
                        Logic = "and",
                        CustomFilters = defaultFilters
                    });
                }


                //Apply filters
                srDTOQuery = srDTOQuery.ApplyFilters(request);

                // Counted after filtering but before paging, so Total is the size of the whole
                // filtered set. For example, 42 matches shown 10 per page still report 42.
                var srCount = await srDTOQuery.CountAsync();


                var serviceRequetsDTO = await srDTOQuery.AddPaging(request).ToListAsync();
                var serviceRequests = new List<ServiceRequestListVM>();

                foreach (var sr in serviceRequetsDTO)
                {
                    var serviceRequest = SerializationHelper.Deserialize<ServiceRequestVM>(sr.ServiceRequest);

                    // Copies the table row's ID onto the deserialized view model before it is
                    // mapped to a list item.
                    serviceRequest.ID = sr.ID;

                    serviceRequests.Add(ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestLisVM(serviceRequest));

                }

                // Takes the injected default group out of the caller's request again, so the next
                // call decides afresh whether to add it. Filters the caller supplied are left
                // alone.
                if (defaultFilters.Any())
                {
                    request.CustomFilters = new List<EntityFilter>();
                }

                return new DataSourceResult
                {
                    Total = srCount,
                    Data = serviceRequests
                };
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Inserts the mapped DTO, replacing any row with the same key. It returns the request's
        /// SRID as the mapper set it.
        /// </summary>
        public async Task<int> CreateAsync(ServiceRequestVM serviceRequest)
        {
            try
            {
                var serviceRequestDTO = ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestDTO(serviceRequest);

                await sqlDatabase.InsertOrReplaceAsync(serviceRequestDTO);
                return serviceRequestDTO.SRID;

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes only a request already stored in the current domain. If no row there has that
        /// SRID, nothing is written and no error is raised.
        /// </summary>
        public async Task UpdateAsync(ServiceRequestVM serviceRequestVM)
        {
            try
            {
                //Update SR
                var serviceRequestDTO = ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestDTO(serviceRequestVM);
                //Fetch matching service request
                var matchingSR = await sqlDatabase.Table<ServiceRequestDTO>().Where(GetDomainPredicate()).Where(a => a.SRID == serviceRequestDTO.SRID).FirstOrDefaultAsync();


                if (matchingSR != null)
                {
                    // Copying the stored row's ID onto the freshly mapped DTO ties the update to
                    // that existing row.
                    serviceRequestDTO.ID = matchingSR.ID;
                    await sqlDatabase.UpdateAsync(serviceRequestDTO);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Upserts one request: it updates the row found by SRID in the current domain, or uses
        /// insert-or-replace when none is found.
        /// </summary>
        public async Task SaveReloadedSR(ServiceRequestVM serviceRequestVM)
        {
            try
            {
                sqlDatabase.Table<ServiceRequestDTO>();
                var serviceRequestDTO = ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestDTO(serviceRequestVM);
                //Find existing SR
                var existingSR = await sqlDatabase.Table<ServiceRequestDTO>().Where(GetDomainPredicate()).Where(a => a.SRID == serviceRequestDTO.SRID).FirstOrDefaultAsync();

                //SR exists? Update it : Insert
                if (existingSR != null)
                {
                    serviceRequestDTO.ID = existingSR.ID;
                    await sqlDatabase.UpdateAsync(serviceRequestDTO);
                }
                else
                {
                    await sqlDatabase.InsertOrReplaceAsync(serviceRequestDTO);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the whole sequence first, then upserts each DTO in order with one lookup per item.
        /// No transaction wraps the calls, so if one fails, the items before it stay written.
        /// </summary>
        public async Task SaveReloadedSRList(IEnumerable<ServiceRequestVM> serviceRequestVM)
        {
            try
            {
                var list = serviceRequestVM.Select(Mappers.ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestDTO).ToList();

                foreach (var serviceRequest in list)
                {
                    //Find existing SR
                    var existingSRInSql = await sqlDatabase.Table<ServiceRequestDTO>().Where(GetDomainPredicate()).Where(a => a.SRID == serviceRequest.SRID).FirstOrDefaultAsync();

                    //SR exists? Update it : Insert
                    if (existingSRInSql != null)
                    {
                        serviceRequest.ID = existingSRInSql.ID;
                        await sqlDatabase.UpdateAsync(serviceRequest);
                    }
                    else
                    {
                        await sqlDatabase.InsertAsync(serviceRequest);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list when the preference is missing or empty. Otherwise it deserializes
        /// the JSON written by SetRecentServiceRequest or DeleteRecentServiceRequest.
        /// </summary>
        public List<ServiceRequestListVM> GetRecentServiceRequests()
        {
            try
            {
                var recentSRs = Preferences.Get(nameof(PreferenceConstants.RecentServiceRequests), string.Empty);
                if (string.IsNullOrEmpty(recentSRs))
                {
                    return new List<ServiceRequestListVM>();
                }
                else
                {
                    return JsonConvert.DeserializeObject<List<ServiceRequestListVM>>(recentSRs);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <param name="resetPosition"> True : If SRID matches, prepend to list. False: Replace with local SR</param>
        public void SetRecentServiceRequest(ServiceRequestListVM serviceRequest, int? tempID = null, bool resetPosition = true)
        {
            try
            {
                //1. Get Current List
                var recentSRs = Preferences.Get(nameof(PreferenceConstants.RecentServiceRequests), string.Empty);
                var srList = !string.IsNullOrEmpty(recentSRs) ? JsonConvert.DeserializeObject<List<ServiceRequestListVM>>(recentSRs) : new List<ServiceRequestListVM>();

                // With no tempID the fallback 0 is used, so an entry whose SRID is 0 also matches.
                // A given tempID lets an entry stored under that ID be matched as well as one
                // under the request's SRID.
                var tempIdOrZero = tempID ?? 0;

                //2. Check if SR exists in the list
                var matchingSR = srList.Where(a => a.SRID == serviceRequest.SRID || a.SRID == tempIdOrZero).FirstOrDefault();

                // Example: list [7, 3, 9] and a request with SRID 9. With resetPosition true the
                // result is [9, 7, 3]. With false the new item takes index 2, keeping [7, 3, 9].
                // Only the first match is changed.
                if (matchingSR != null)
                {
                    //3.1 SR exists.
                    var matchedSRIndex = srList.IndexOf(matchingSR);

                    //3.2 Replace old with new
                    if (matchedSRIndex != -1)
                    {
                        //3.3 Re-sort below
                        if (resetPosition)
                        {
                            srList.RemoveAt(matchedSRIndex);
                            srList.Insert(0, serviceRequest);
                        }
                        //3.2 OR replace SR
                        else
                        {
                            srList[matchedSRIndex] = serviceRequest;
                        }
                    }
                }
                else
                {
                    //4,1 SR does not exist. Prepend
                    srList.Insert(0, serviceRequest);
                }
                //5 Retain only top 5 SRs
                srList = srList.Take(5).ToList();


                // The Take(5) above caps the list. With five entries and a new SRID, the new item
                // goes first and the oldest last entry is dropped. The capped list is then saved
                // as JSON.
                Preferences.Set(nameof(PreferenceConstants.RecentServiceRequests), JsonConvert.SerializeObject(srList));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the first entry with this SRID, writes the list back and returns true. It
        /// returns false without touching the preference when nothing matches, including when
        /// nothing is stored.
        /// </summary>
        public bool DeleteRecentServiceRequest(int SRID)
        {
            try
            {
                //1. Get current recent SR list
                var recentSRs = Preferences.Get(nameof(PreferenceConstants.RecentServiceRequests), string.Empty);
                var srList = !string.IsNullOrEmpty(recentSRs) ? JsonConvert.DeserializeObject<List<ServiceRequestListVM>>(recentSRs) : new List<ServiceRequestListVM>();

                //2. Check if SR exists in the list
                var matchingSR = srList.Where(a => a.SRID == SRID).FirstOrDefault();

                if (matchingSR != null)
                {
                    //3.1 SR found.
                    srList.Remove(matchingSR);
                    Preferences.Set(nameof(PreferenceConstants.RecentServiceRequests), JsonConvert.SerializeObject(srList));
                    return true;
                }
                else
                {
                    //SR not found
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
