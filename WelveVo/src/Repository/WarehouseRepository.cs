/*
 * Stores and queries warehouse parts and part details in the local SQLite database, and builds
 * tree nodes for warehouses, classes and locations. One shared instance is created on first access
 * and takes its connection from QuarevikDB. FetchAsync limits part details to the current domain
 * from Preferences, applies the request's filters and at most one warehouse, location or class
 * predicate, then counts and pages the result. Location and class predicates come from recursive
 * queries that return an id and all its descendants. InitTables drops and recreates the part
 * tables, so it wipes their rows and has to run before any data is saved.
 */
using Xamarin.Essentials;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Entities;
using WelveVo.Data;
using SQLite;
using System.Threading.Tasks;
using WelveVo.Helpers.Paging;
using WelveVo.Helpers.Extensions;
using System.Linq.Expressions;
using WelveVo.Helpers.Filters;
using System.Collections.Generic;
using WelveVo.Mappers;
using System.Linq;
using WelveVo.Helpers;
using System;


namespace WelveVo.Repository
{
    public class WarehouseRepository
    {
        #region Singleton

        /// <summary>
        /// Created on the first read of Instance and reused by every later caller.
        /// </summary>
        private static WarehouseRepository _Instance;
        public static WarehouseRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new WarehouseRepository();
                }
                return _Instance;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The connection that every query and write in this class uses.
        /// </summary>
        public SQLiteAsyncConnection sqlDatabase;
        public QuarevikDB quarevikDB;


        public WarehouseRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();
        }

        #endregion

        # region Init Table for parts and part details
        /// <summary>
        /// Drops each table before recreating it, so all stored parts and part details are lost and
        /// callers must load the data again.
        /// </summary>
        public async Task InitTables()
        {
            try
            {
                await sqlDatabase.DropTableAsync<PartDTO>();
                await sqlDatabase.CreateTableAsync<PartDTO>();

                await sqlDatabase.DropTableAsync<PartDetailDTO>();
                await sqlDatabase.CreateTableAsync<PartDetailDTO>();

            }
            catch (System.Exception ex)
            {
                // A bare throw passes the exception to the caller with its original stack trace.
                throw;
            }
        }
        #endregion

        #region Part CRUD Methods
        public async Task SaveAsync(IEnumerable<PartVM> parts)
        {
            try
            {
                List<PartDTO> partDTOS = parts.Select(p => WarehouseInventoryMappers.Map_PartVM_PartDTO(p)).ToList();
                // The true argument runs the whole batch in one transaction, so a failing row
                // rolls back every insert in the call.
                await sqlDatabase.InsertAllAsync(partDTOS, true);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region Part Details CRUD Methods
        public async Task<DataSourceResult> FetchAsync(DataSourceRequest request)
        {
            int partCount;
            try
            {
                // The domain predicate is applied first, so every later filter only narrows rows
                // of the current domain.
                var partDTOQuery = sqlDatabase.Table<PartDetailDTO>().Where(GetDomainPredicate());
                // Awaited before the query runs because location and class predicates need
                // recursive lookups first.
                var classwhrExpr = await SetClassLocationFilter(request);
                partDTOQuery = partDTOQuery.ApplyFilters(request);

                if (classwhrExpr != null)
                    partDTOQuery = partDTOQuery.Where(classwhrExpr);

                // The count is taken before paging, so Total holds every match and not just the
                // size of the returned page.
                partCount = await partDTOQuery.CountAsync();

                List<PartDetailDTO> partResult = await partDTOQuery.AddPaging(request).ToListAsync();

                List<PartDetailVM> partList = new List<PartDetailVM>();

                foreach (var dtoItem in partResult)
                {
                    var pk = WarehouseInventoryMappers.Map_PartDetailDTO_PartDetailVM(dtoItem);
                    partList.Add(pk);
                }

                return new DataSourceResult { Total = partCount, Data = partList };
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a predicate based on the child categories for category id match
        /// </summary>
        private async Task<Expression<Func<PartDetailDTO, bool>>> BuildClassLocationPredicate(DataSourceRequest request, string filterProperty)
        {
            Expression<Func<PartDetailDTO, bool>> whereExpr = null;
            // Property names match by substring, and when several filter groups match, the last
            // one wins.
            var filter = request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property.Contains(filterProperty))).LastOrDefault();
            if (filter != null)
            {
                var id = 0;
                // The value comes from the first matching entry in that group. A non-numeric value
                // leaves the predicate null, so no hierarchy or warehouse filter is applied.
                if (int.TryParse(filter.CustomFilters.FirstOrDefault(a => a.Property.Contains(filterProperty)).Value, out id))
                {
                    switch (filterProperty)
                    {
                        case "LocationID":
                            // The list holds the requested location and all of its descendants. An
                            // unknown id gives an empty list, which matches no rows.
                            var categories = await GetLocationHierarchy(id);
                            whereExpr = a => categories.Contains(a.LocationID);
                            break;
                        case "ClassID":
                        case "Part.ClassID":
                            var classes = await GetClassHierarchy(id);
                            whereExpr = a => classes.Contains(a.ClassID);
                            break;
                        case "WarehouseID":
                            // Warehouses are matched on their own id, with no hierarchy lookup.
                            whereExpr = a => a.WarehouseID == id;
                            break;
                    }
                }
            }
            return whereExpr;
        }

        /// <summary>
        /// Checks warehouse, location and class in that order, and each later match replaces the
        /// earlier predicate, so only one survives. For example, WarehouseID=3 together with
        /// LocationID=10 keeps only the filter for location 10 and its sub-locations.
        /// </summary>
        private async Task<Expression<Func<PartDetailDTO, bool>>> SetClassLocationFilter(DataSourceRequest request)
        {
            Expression<Func<PartDetailDTO, bool>> whrExpression = null;

            if (request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property.Contains("WarehouseID"))).ToList().Count > 0)
                whrExpression = await BuildClassLocationPredicate(request, "WarehouseID");

            if (request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property.Contains("LocationID"))).ToList().Count > 0)
                whrExpression = await BuildClassLocationPredicate(request, "LocationID");

            if (request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property.Contains("ClassID") || a.Property.Contains("Part.ClassID"))).ToList().Count > 0)
                whrExpression = await BuildClassLocationPredicate(request, request.CustomFilters.Any(t => t.CustomFilters.Any(a => a.Property.Contains("ClassID"))) ? "ClassID" : "Part.ClassID");

            return whrExpression;
        }

        public async Task<List<int>> GetLocationHierarchy(int categoryId)
        {
            try
            {
                // The seed row is the given location. Each recursive step adds the rows whose
                // parent is already collected. If 5 has children 8 and 9, and 9 has child 12, the
                // result is 5, 8, 9 and 12.
                string cmdText = "WITH RECURSIVE categoryHierarchy (LocationID,  ParentLocationID) AS (SELECT LocationID,ParentLocationID FROM PILocationDTO WHERE LocationID = ? UNION ALL SELECT e.LocationID, e.ParentLocationID FROM PILocationDTO e INNER JOIN categoryHierarchy eh ON e.ParentLocationID = eh.LocationID) SELECT LocationID FROM categoryHierarchy";

                // The single selected column fills only LocationID on each returned row.
                var categoryTask = await sqlDatabase.QueryAsync<PILocationDTO>(cmdText, categoryId);

                List<int> categoryHierarchy = new List<int>();
                categoryTask.ForEach(c => { categoryHierarchy.Add(c.LocationID); });

                return categoryHierarchy;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<int?>> GetClassHierarchy(int classId)
        {
            try
            {
                // Walks the class tree the same way as the location query, starting from classId
                // and collecting every descendant class.
                string cmdText = "WITH RECURSIVE classHierarchy (ClassID,  ParentClassID) AS (SELECT ClassID,ParentClassID FROM PIClassDTO WHERE ClassID = ? UNION ALL SELECT e.ClassID, e.ParentClassID FROM PIClassDTO e INNER JOIN classHierarchy eh ON e.ParentClassID = eh.ClassID) SELECT ClassID FROM classHierarchy";

                var categoryTask = await sqlDatabase.QueryAsync<PIClassDTO>(cmdText, classId);

                // Nullable ints, the element type the ClassID predicate in
                // BuildClassLocationPredicate tests against.
                List<int?> classHierarchy = new List<int?>();
                categoryTask.ForEach(c => { classHierarchy.Add(c.ClassID); });

                return classHierarchy;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private Expression<Func<PartDetailDTO, bool>> GetDomainPredicate()
        {
            // Read on every call, so a change of domain takes effect on the next query. The
            // default of 0 is used when no domain is stored.
            int domainID = Preferences.Get("DomainID", 0);
            return a => a.DomainID == domainID;
        }

        #endregion

        #region One-Line CRUD methods
        public async Task<PartDetailDTO> OL_GetAsync(Expression<Func<PartDetailDTO, bool>> predicate)
        {
            try
            {
                // Returns the first matching row, or null when none matches.
                return await sqlDatabase.Table<PartDetailDTO>().Where(predicate).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task OL_SaveAllAsync(IEnumerable<OL_PartListVM> parts)
        {
            try
            {
                // Maps each one-line list item to a part detail row. All rows are inserted in one
                // transaction.
                List<PartDetailDTO> partDTOS = parts.Select(p => WarehouseInventoryMappers.Map_OL_PartListVM_PartDTO(p)).ToList();
                await sqlDatabase.InsertAllAsync(partDTOS, true);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Subtracts the estimated units from the stored available quantity. If the row is missing,
        /// nothing is changed.
        /// </summary>
        public async Task OL_UpdatePartAvailQty(int partDetailID, double estimatedUnits)
        {
            var partDetailItem = await OL_GetAsync(t => t.PartsDetailID == partDetailID);

            if (partDetailItem != null)
            {
                // Only subtracted. An estimate larger than the stock, such as 5 from 3, leaves -2.
                partDetailItem.AvailableQty -= estimatedUnits;
                await sqlDatabase.UpdateAsync(partDetailItem);
            }
        }
        #endregion


        #region TreeView methods for: Warehouse, Class and Location
        public async Task<List<TreeVM>> GetPIWarehouses()
        {

            int domainID = Preferences.Get("DomainID", 0);

            // Includes the current domain's warehouses and rows with DomainID 0, which are shown
            // for every domain.
            var warehouseList = await sqlDatabase.Table<WarehouseDTO>()
                .Where(c => c.DomainID == domainID || c.DomainID == 0)
                .ToListAsync();

            // Sorted by display text after mapping.
            return warehouseList.Select(w => LookupMappers.Map_WarehouseDTO_TreeVM(w))
                .ToList().OrderBy(t => t.text).ToList();
        }
        public async Task<List<TreeVM>> GetPIClasses(int level, int? parentClassID = null)
        {

            int domainID = Preferences.Get("DomainID", 0);

            // Both 0 and null select top-level classes, whose ParentClassID is null.
            int? parentId = parentClassID == 0 ? null : parentClassID;

            var pIClassList = await sqlDatabase.Table<PIClassDTO>()
                .Where(c => (c.ParentClassID == parentId) && (c.DomainID == domainID || c.DomainID == 0))
                .ToListAsync();

            return pIClassList.Select(c => LookupMappers.Map_PIClassDTO_TreeVM(c, level))
                .ToList().OrderBy(t => t.text).ToList();
        }

        public async Task<List<TreeVM>> GetPILocations(int level, int warehouseID, int parentLocationID = 0)
        {

            int domainID = Preferences.Get("DomainID", 0);

            // A parent of 0 selects top-level locations. The cast lets the conditional yield an
            // int? with null.
            int? parentId = parentLocationID == 0 ? null : (int?)parentLocationID;

            var pILocationList = await sqlDatabase.Table<PILocationDTO>()
                .Where(c => (c.WarehouseID == warehouseID) && (c.ParentLocationID == parentId)
                                                                   && (c.DomainID == domainID || c.DomainID == 0))
                .ToListAsync();

            // The final sort is by text. Because OrderBy is stable, locations with equal text stay
            // in SortOrder order.
            return pILocationList.OrderBy(t => t.SortOrder).ToList()
                .Select(loc => LookupMappers.Map_PILocationDTO_TreeVM(loc, level)).ToList().OrderBy(t => t.text).ToList();
        }

        #endregion
    }
}
