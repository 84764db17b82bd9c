/*
 * Keeps work orders in a local SQLite table, each row holding the whole order serialized in its
 * WorkOrder column, and keeps a short most-recent list in device preferences as JSON. Every table
 * query is restricted to the DomainID read from preferences at call time, so switching that
 * preference hides rows from other domains. Listing applies an optional text search, caller or
 * default status filters, a count and paging, then maps payloads to list items. Writes map a view
 * model to a DTO and update the row found by WOID or insert a new one. A single shared instance
 * uses the connection from QuarevikDB.Instance.
 */
using WelveVo.Data;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public class WorkOrderRepository
    {
        /// <summary>
        /// Built on the first access to Instance and returned on every later one.
        /// </summary>
        private static WorkOrderRepository _Instance;

        public QuarevikDB quarevikDB;
        public SQLiteAsyncConnection sqlDatabase;

        public static WorkOrderRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new WorkOrderRepository();
                }
                return _Instance;
            }
        }
        public WorkOrderRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();

        }

        /// <summary>
        /// Drops and recreates the WorkOrderDTO table, which discards all stored work orders for
        /// every domain. It must run before the other methods can query the table.
        /// </summary>
        public async Task InitTables()
        {
            try
            {
                await sqlDatabase.DropTableAsync<WorkOrderDTO>();

                // Create a table for the WorkOrderDTO class, using the properties for column names.
                await sqlDatabase.CreateTableAsync<WorkOrderDTO>();
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so database errors reach the caller
                // as raised. Every catch block in this class behaves the same way.
                throw;
            }
        }

        //Predicate to filter WO by DomainID
        private System.Linq.Expressions.Expression<Func<WorkOrderDTO, bool>> GetDomainPredicate()
        {
            // Fetched anew for each query, so a DomainID change applies immediately. A missing key
            // gives 0, which matches only rows saved with DomainID 0.
            var domain_id = Preferences.Get("DomainID", 0);
            return a => a.DomainID == domain_id;

        }

        public async Task<DataSourceResult> FetchAsync(DataSourceRequest request, string searchFilter = "")
        {
            try
            {
                var woDTOQuery = sqlDatabase.Table<WorkOrderDTO>().Where(GetDomainPredicate());

                var defaultFilters = new List<EntityFilterItem>();
                //Mapping for expression filtering
                if (searchFilter != string.Empty)
                {
                    // Skipped for the default empty string. WONumber is matched as given, while
                    // AssetName and AssetNumber are lowercased on both sides. For example, "pump"
                    // finds an asset named "Main Pump".
                    woDTOQuery = woDTOQuery
                        .Where(a => a.WONumber.Contains(searchFilter) || a.AssetName.ToLower().Contains(searchFilter.ToLower()) || a.AssetNumber.ToLower().Contains(searchFilter.ToLower()));
                }

                // request.CustomFilters must be non-null. With no caller filters, an "and" group
                // is added that excludes WOStatus values Cancel and Close. Any caller filter
                // switches this default off, and the text search above applies either way.
                if (!request.CustomFilters.Any())
                {
                    defaultFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "WOStatus" },
                        Value = "Cancel",
                        Operator = OperatorComparer.NotEqual
                    });

                    defaultFilters.Add(new EntityFilterItem()
                    {
                        Property = new string[] { "WOStatus" },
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
                woDTOQuery = woDTOQuery.ApplyFilters(request);

                // The count comes before paging, so Total covers the full filtered set. For
                // example, 120 matches with a page size of 20 still give Total 120.
                var woCount = await woDTOQuery.CountAsync();


                var workOrdersDTO = await woDTOQuery.AddPaging(request).ToListAsync();
                var workOrders = new List<WorkOrderListVM>();

                foreach (var wo in workOrdersDTO)
                {
                    var workOrder = SerializationHelper.Deserialize<WorkOrderVM>(wo.WorkOrder);

                    // Puts the table row's ID onto the deserialized view model before mapping it
                    // to the list item.
                    workOrder.ID = wo.ID;

                    workOrders.Add(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(workOrder));
                }

                // Clears the injected default group from the caller's request so it does not count
                // as a caller filter on the next call. Filters the caller supplied stay in place.
                if (defaultFilters.Any())
                {
                    request.CustomFilters = new List<EntityFilter>();
                }

                return new DataSourceResult
                {
                    Total = woCount,
                    Data = workOrders
                };

            }

            catch (Exception)
            {
                throw;
            }

        }

        public async Task<WorkOrderVM> GetAsync(int WOID)
        {
            try
            {
                //Fetch matching workOrder
                var matchingWO = await sqlDatabase.Table<WorkOrderDTO>().Where(a => a.WOID == WOID).Where(GetDomainPredicate()).FirstOrDefaultAsync();
                // Null when no row in the current domain has this WOID. The returned model is
                // built from the payload alone, without the row's ID.
                if (matchingWO != null)
                {
                    return SerializationHelper.Deserialize<WorkOrderVM>(matchingWO.WorkOrder);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }


        public async Task UpdateAsync(WorkOrderVM workOrderVM)
        {
            try
            {
                //Update WO
                var workOrderDTO = WorkOrderMapper.Map_WorkOrderVM_WorkOrderDTO(workOrderVM);
                //Fetch matching workOrder
                var matchingWO = await sqlDatabase.Table<WorkOrderDTO>().Where(a => a.WOID == workOrderDTO.WOID).Where(GetDomainPredicate()).FirstOrDefaultAsync();


                // Only an existing row in the current domain is overwritten. With no match the
                // call does nothing and raises no error.
                if (matchingWO != null)
                {
                    // Taking the stored row's ID makes UpdateAsync write over that row.
                    workOrderDTO.ID = matchingWO.ID;
                    await sqlDatabase.UpdateAsync(workOrderDTO);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task DeleteAsync(int workOrderID)
        {
            try
            {
                var matchingWO = await sqlDatabase.Table<WorkOrderDTO>().Where(w => w.WOID == workOrderID).Where(GetDomainPredicate()).FirstOrDefaultAsync();
                // Deleting a WOID that is absent, or stored under another domain, is a silent
                // no-op.
                if (matchingWO != null)
                {
                    await sqlDatabase.DeleteAsync(matchingWO);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> CreateAsync(WorkOrderVM workOrder)
        {
            try
            {
                var workOrderDTO = WorkOrderMapper.Map_WorkOrderVM_WorkOrderDTO(workOrder);

                // Insert-or-replace overwrites any row with the same key. The value returned is
                // the work order's WOID, not a row identifier from SQLite.
                await sqlDatabase.InsertOrReplaceAsync(workOrderDTO);

                return workOrderDTO.WOID;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps all items first, then upserts them one by one with a lookup query each. Nothing
        /// wraps them in a transaction, so items saved before a failure remain.
        /// </summary>
        public async Task SaveReloadedWorkOrderList(IEnumerable<WorkOrderVM> workOrderVM)
        {
            try
            {
                sqlDatabase.Table<WorkOrderDTO>();
                var list = workOrderVM.Select(Mappers.WorkOrderMapper.Map_WorkOrderVM_WorkOrderDTO).ToList();

                foreach (var workOrder in list)
                {
                    //Find existing WO
                    var existingWOInSql = await sqlDatabase.Table<WorkOrderDTO>().Where(GetDomainPredicate()).Where(a => a.WOID == workOrder.WOID).FirstOrDefaultAsync();

                    //WO exists? Update it : Insert
                    if (existingWOInSql != null)
                    {
                        workOrder.ID = existingWOInSql.ID;
                        await sqlDatabase.UpdateAsync(workOrder);
                    }
                    else
                    {
                        // New items use plain InsertAsync here, while SaveReloadedWorkOrder uses
                        // insert-or-replace.
                        await sqlDatabase.InsertAsync(workOrder);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Upserts a single work order: it updates the row found by WOID in the current domain, or
        /// falls back to insert-or-replace.
        /// </summary>
        public async Task SaveReloadedWorkOrder(WorkOrderVM workOrder)
        {
            try
            {
                sqlDatabase.Table<WorkOrderDTO>();
                var workOrderDTO = WorkOrderMapper.Map_WorkOrderVM_WorkOrderDTO(workOrder);
                //Find existing WO
                var existingWOInSql = await sqlDatabase.Table<WorkOrderDTO>().Where(GetDomainPredicate()).Where(a => a.WOID == workOrderDTO.WOID).FirstOrDefaultAsync();

                //WO exists? Update it : Insert
                if (existingWOInSql != null)
                {
                    workOrderDTO.ID = existingWOInSql.ID;
                    await sqlDatabase.UpdateAsync(workOrderDTO);
                }
                else
                {
                    await sqlDatabase.InsertOrReplaceAsync(workOrderDTO);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<WorkOrderListVM> GetRecentWorkOrders()
        {
            try
            {
                // An absent or empty preference yields a new empty list. Otherwise the JSON kept
                // by SetRecentWorkOrder and DeleteRecentWorkOrder is deserialized.
                var recentWOs = Preferences.Get(nameof(PreferenceConstants.RecentWorkOrders), string.Empty);
                if (string.IsNullOrEmpty(recentWOs))
                {
                    return new List<WorkOrderListVM>();
                }
                else
                {
                    return JsonConvert.DeserializeObject<List<WorkOrderListVM>>(recentWOs);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetRecentWorkOrder(WorkOrderListVM workOrder, int? tempID = null, bool resetPosition = true)
        {
            try
            {
                //1. Get Current List
                var recentWOs = Preferences.Get(nameof(PreferenceConstants.RecentWorkOrders), string.Empty);
                var woList = !string.IsNullOrEmpty(recentWOs) ? JsonConvert.DeserializeObject<List<WorkOrderListVM>>(recentWOs) : new List<WorkOrderListVM>();

                // When tempID is null this becomes 0, so an entry with WOID 0 also matches. A
                // supplied tempID lets an entry stored under that ID be matched besides the
                // order's own WOID.
                var tempIdOrZero = tempID ?? 0;

                //2. Check if WO exists in the list
                var matchingWO = woList.Where(a => a.WOID == workOrder.WOID || a.WOID == tempIdOrZero).FirstOrDefault();

                // Example: list [4, 8, 2] and an order with WOID 2. With resetPosition true the
                // list becomes [2, 4, 8]. With false the order replaces index 2, keeping [4, 8,
                // 2]. Only the first match is touched.
                if (matchingWO != null)
                {
                    //3.1 WO exists.
                    var matchedWOIndex = woList.IndexOf(matchingWO);

                    //3.2 Replace old with new
                    if (matchedWOIndex != -1)
                    {
                        //3.3 Re-sort below
                        if (resetPosition)
                        {
                            woList.RemoveAt(matchedWOIndex);
                            woList.Insert(0, workOrder);
                        }
                        //OR replace WO
                        else
                        {
                            woList[matchedWOIndex] = workOrder;
                        }
                    }
                }
                else
                {
                    //4,1 WO does not exist. Prepend
                    woList.Insert(0, workOrder);
                }
                //5 Retain only top 5 WOs
                woList = woList.Take(5).ToList();


                // The Take(5) above means a sixth entry pushes out the last one: five stored
                // orders plus a new WOID keep the new one and the first four. The trimmed list is
                // stored as JSON.
                Preferences.Set(nameof(PreferenceConstants.RecentWorkOrders), JsonConvert.SerializeObject(woList));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the first entry with this WOID, saves the list and returns true. It returns
        /// false and writes nothing when no entry matches or nothing is stored.
        /// </summary>
        public bool DeleteRecentWorkOrder(int WOID)
        {
            try
            {
                //1. Get current recent WO list
                var recentWOs = Preferences.Get(nameof(PreferenceConstants.RecentWorkOrders), string.Empty);
                var woList = !string.IsNullOrEmpty(recentWOs) ? JsonConvert.DeserializeObject<List<WorkOrderListVM>>(recentWOs) : new List<WorkOrderListVM>();

                //2. Check if WO exists in the list
                var matchingWO = woList.Where(a => a.WOID == WOID).FirstOrDefault();

                if (matchingWO != null)
                {
                    //3.1 WO found.
                    woList.Remove(matchingWO);
                    Preferences.Set(nameof(PreferenceConstants.RecentWorkOrders), JsonConvert.SerializeObject(woList));

                    return true;
                }
                else
                {
                    //WO not found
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
