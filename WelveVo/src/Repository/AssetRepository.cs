/*
 * Keeps asset records in a local SQLite database and reads them back as view models for lists,
 * detail screens and counts. Nearly every query is limited to the domain stored under the
 * "DomainID" preference, read at the moment of the call. FetchAsync first turns category or class
 * filters into ID lists, using recursive hierarchy queries. It then adds search, sort, the
 * pending-queue filter and paging, and maps the rows to list items. The save methods either upsert
 * by AssetID or bulk insert. InitTables drops and recreates the asset and class-attribute tables,
 * so it erases anything saved before it runs.
 */
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Helpers;
using WelveVo.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public class AssetRepository
    {
        /// <summary>
        /// Stays null until Instance is first read; from then on it holds the object that Instance
        /// returns.
        /// </summary>
        private static AssetRepository _Instance = null;

        #region Database
        /// <summary>
        /// Taken once in the constructor from QuarevikDB, so every method here uses this one
        /// connection.
        /// </summary>
        public SQLiteAsyncConnection sqlDatabase;
        public QuarevikDB quarevikDB;
        #endregion

        #region Repositories
        /// <summary>
        /// Supplies the class attribute list that FetchAttributeZones groups into zones.
        /// </summary>
        LookupRepository lookupRepository;
        #endregion

        #region Constructor
        public AssetRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();

            lookupRepository = LookupRepository.Instance;
        }
        #endregion

        #region Singleton
        public static AssetRepository Instance
        {
            get
            {
                // Only the first read creates the repository; later reads get the same object. No
                // lock is taken, and the constructor stays public.
                if (_Instance == null)
                {
                    _Instance = new AssetRepository();
                }

                return _Instance;
            }
        }
        #endregion

        #region Methods

        #region Creation/Preparation/Initialization
        /// <summary>
        /// Upserts a single asset by AssetID. The lookup is not limited to the current domain,
        /// unlike the one in SaveReloadedAssetList.
        /// </summary>
        public async Task SaveReloadedAsset(AssetVM assetVM)
        {
            try
            {
                sqlDatabase.Table<AssetDTO>();
                var asset = Mappers.AssetInventoryMappers.Map_AssetVM_AssetDTO(assetVM);
                var _asset = await sqlDatabase.Table<AssetDTO>().Where(a => a.AssetID == asset.AssetID).FirstOrDefaultAsync();

                if (_asset != null)
                {
                    // Copying the stored row's ID onto the mapped record makes UpdateAsync
                    // overwrite that row instead of treating the record as new.
                    asset.ID = _asset.ID;
                    await sqlDatabase.UpdateAsync(asset);
                }
                else
                {
                    await sqlDatabase.InsertAsync(asset);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs one lookup and one write per asset without a shared transaction. If one write
        /// throws, the assets already written stay saved and the rest are skipped.
        /// </summary>
        public async Task SaveReloadedAssetList(IEnumerable<OL_AssetListVM> assetVM)
        {
            try
            {
                var assets = assetVM.Select(Mappers.AssetInventoryMappers.Map_OL_AssetListVM_AssetDTO).ToList();
                foreach (var asset in assets)
                {
                    // The lookup is limited to the current domain, so an asset with the same
                    // AssetID in another domain is inserted as a separate row.
                    var _asset = await sqlDatabase.Table<AssetDTO>().Where(GetDomainPredicate()).Where(a => a.AssetID == asset.AssetID).FirstOrDefaultAsync();
                    if (_asset != null)
                    {
                        asset.ID = _asset.ID;
                        await sqlDatabase.UpdateAsync(asset);
                    }
                    else
                    {
                        await sqlDatabase.InsertAsync(asset);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Drops both tables before recreating them, so every stored asset and class attribute is
        /// lost; saves must come after this call.
        /// </summary>
        public async Task InitTables()
        {
            try
            {
                //Make sure to drop tables
                await sqlDatabase.DropTableAsync<AssetDTO>();
                await sqlDatabase.CreateTableAsync<AssetDTO>();
                await sqlDatabase.DropTableAsync<ClassAttributeDTO>();
                await sqlDatabase.CreateTableAsync<ClassAttributeDTO>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Builds one query in a set order: domain and active rows, then category or class, then
        /// search, then sort, then pending-only and paging. request.Sort.Property must not be null.
        /// Sort names other than ASSETNAME and ASSETCODE leave the order to SQLite.
        /// </summary>
        public async Task<DataSourceResult> FetchAsync(DataSourceRequest request, bool isUnsynced=false, string searchFilter = "")
        {
            // This call removes category and class filter groups from request.CustomFilters, so
            // the caller's request object changes.
            var predicate = await SetClassCategoryFilter(request);

            var query = sqlDatabase.Table<AssetDTO>().Where(GetDomainPredicate()).Where(a => a.IsActive == true);
            if (predicate != null)
                query = query.Where(predicate);
            // The search text matches AssetNumber or AssetName, as the online search does.
            if (!string.IsNullOrEmpty(searchFilter))
                query = query.Where(a => a.AssetNumber.Contains(searchFilter) || a.AssetName.Contains(searchFilter));
            
            //Sort
            switch (request.Sort.Property.ToUpper())
            {
                case ("ASSETNAME"):
                    query = request.Sort.Direction == DataSourceRequestSortDirection.Ascending ? query.OrderBy(a => a.AssetName) : query.OrderByDescending(a => a.AssetName);
                    break;
                case ("ASSETCODE"):
                    query = request.Sort.Direction == DataSourceRequestSortDirection.Ascending ? query.OrderBy(a => a.AssetNumber) : query.OrderByDescending(a => a.AssetNumber);
                    break;
            }

            try
            {
                //isUnsynced is true if for unsynced filter in assetlist
                if (isUnsynced == true)
                {
                    // Pending asset-inventory queue entries mark unsynced edits; their TempID is
                    // matched against AssetID.
                    var result = await sqlDatabase.Table<QueueDTO>().Where(q => q.EntityType == EntityType.AssetInventory && q.Status == Status.Pending).ToListAsync();

                    var assetIds = result.Select(a => a.TempID).ToList();

                    query = query.Where(x => assetIds.Contains(x.AssetID));
                }

                // The count is taken before Skip/Take, so Total is the full filtered count, not
                // the size of the page.
                var count = await query.CountAsync();
                if (request.PageSize > 0)
                {
                    // Page is 1-based. For example, Page 3 with PageSize 20 skips 40 rows and
                    // takes 20. A PageSize of zero or less returns every matching row.
                    query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
                }

                var items = await query.ToListAsync();

                //Convert to VM
                var itemsvm = items.Select(Mappers.AssetInventoryMappers.Map_AssetDTO_AssetListVM);

                return new DataSourceResult()
                {
                    Data = itemsvm.ToList(),
                    Total = count
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses sqlite-net's Get, which throws when no row matches rather than returning null. The
        /// predicate is used as given, with no domain filter added.
        /// </summary>
        public async Task<AssetDTO> GetAsync(Expression<Func<AssetDTO, bool>> predicate)
        {
            try
            {
                return await sqlDatabase.GetAsync(predicate);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts without checking for an existing AssetID, so calling it twice for one asset
        /// stores two rows; SaveReloadedAsset is the upsert path.
        /// </summary>
        public async Task CreateAsync(AssetVM assetVM)
        {
            try
            {
                var asset = Mappers.AssetInventoryMappers.Map_AssetVM_AssetDTO(assetVM);

                await sqlDatabase.InsertAsync(asset);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no row exists in the current domain or its Asset column is empty.
        /// Otherwise it deserializes that column into an AssetVM and attaches attribute zones built
        /// for the asset's class.
        /// </summary>
        public async Task<AssetVM> GetAsync(int assetID)
        {
            try
            {
                var _asset = await sqlDatabase.Table<AssetDTO>().Where(a => a.AssetID == assetID).Where(GetDomainPredicate()).FirstOrDefaultAsync();

                if (_asset != null && _asset.Asset != null && _asset.Asset.Any())
                {
                    AssetVM asset = SerializationHelper.Deserialize<AssetVM>(_asset.Asset);
                    asset.AttributeZones = await FetchAttributeZones(asset.ClassID, asset);
                    return asset;
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs a row with the same AssetID to exist already. The Get call throws when none is
        /// found, and the lookup ignores the domain.
        /// </summary>
        public async Task UpdateAsync(AssetVM assetVM)
        {
            try
            {
                var asset = Mappers.AssetInventoryMappers.Map_AssetVM_AssetDTO(assetVM);
                var _asset = await sqlDatabase.GetAsync<AssetDTO>(a => a.AssetID == asset.AssetID);
                asset.ID = _asset.ID;
                await sqlDatabase.UpdateAsync(asset);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an ID-list predicate or null. A category filter takes precedence; when it is
        /// used, any class filter groups remain in the request. Every group mentioning CategoryID
        /// is removed, and the value is read from the last such group. A value that does not parse
        /// as an int falls through to the class check.
        /// </summary>
        private async Task<Expression<Func<AssetDTO, bool>>> SetClassCategoryFilter(DataSourceRequest request)
        {
            // Filter for specific Category
            if (request.CustomFilters.Any(t => t.CustomFilters.Any(a => a.Property[0] == "CategoryID")))
            {
                var filter = request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property[0] == "CategoryID")).LastOrDefault();
                foreach (var x in request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property[0] == "CategoryID")).ToList())
                {
                    request.CustomFilters.Remove(x);
                }

                if (filter != null)
                {
                    int id = 0;
                    if (int.TryParse(filter.CustomFilters.FirstOrDefault(a => a.Property[0] == "CategoryID").Value, out id) == true)
                    {
                        // For example, a value of "12" gives category 12 plus all its descendants,
                        // and the predicate keeps assets whose CategoryID is in that list.
                        var categories = await GetCategoryHierarchy(id);

                        return a => categories.Contains(a.CategoryID);
                    }
                }
            }

            // Filter for specific Class
            if (request.CustomFilters.Any(t => t.CustomFilters.Any(a => a.Property[0] == "ClassID")))
            {
                // Same steps as for categories: remove every ClassID group, parse the last one,
                // and match the class with all its descendant classes.
                var filter = request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property[0] == "ClassID")).LastOrDefault();
                foreach (var x in request.CustomFilters.Where(t => t.CustomFilters.Any(a => a.Property[0] == "ClassID")).ToList())
                {
                    request.CustomFilters.Remove(x);
                }

                if (filter != null)
                {
                    int id = 0;
                    if (int.TryParse(filter.CustomFilters.FirstOrDefault(a => a.Property[0] == "ClassID").Value, out id) == true)
                    {
                        var classes = await GetClassHierarchy(id);


                        return a => classes.Contains(a.ClassID);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the direct children of parentCategoryId, mapped to tree nodes and sorted by
        /// their text. Categories with DomainID 0 are included alongside the current domain.
        /// </summary>
        public async Task<List<TreeVM>> GetCategories(int? parentCategoryId = null)
        {
            try
            {
                //Domain query
                int domainID = Preferences.Get("DomainID", 0);

                var categories = await sqlDatabase.Table<CategoryDTO>().Where(c => c.ParentCategoryID == parentCategoryId && (c.DomainID == domainID || c.DomainID == 0))
                    .OrderBy(x => x.CategoryName).ToListAsync();

                var categoriesVM = new List<TreeVM>();

                foreach (var item in categories)
                {
                    categoriesVM.Add(Mappers.LookupMappers.Map_CategoryDTO_TreeVM(item));
                }

                return categoriesVM.OrderBy(t => t.text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<TreeVM>> GetClasses(int? parentClassId = null)
        {
            try
            {
                //Domain Query
                int domainID = Preferences.Get("DomainID", 0);

                // Unlike categories, shared classes are the ones with a null DomainID, not 0.
                var classes = await sqlDatabase.Table<ClassDTO>().Where(c => c.ParentClassID == parentClassId && (c.DomainID == domainID || c.DomainID == null))
                  .OrderBy(x => x.ClassName).ToListAsync();

                var classesVM = new List<TreeVM>();

                foreach (var item in classes)
                {
                    classesVM.Add(Mappers.LookupMappers.Map_ClassDTO_TreeVM(item));
                }

                return classesVM.OrderBy(t => t.text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Groups the class's attributes by DockZone and takes the zone label, sort order and ID
        /// from the first attribute in each group. Only that first attribute's non-hidden fields
        /// become the zone's fields. The zones are returned ordered by SortOrder.
        /// </summary>
        public async Task<IList<ClassAttributeZoneVM>> FetchAttributeZones(int classId, AssetVM asset)
        {
            try
            {
                var attributeZones = (await lookupRepository.GetClassAttributeList(classId))
                   .GroupBy(c => c.DockZone, customField => customField, (key, value) => new ClassAttributeZoneVM
                   {
                       ZoneLabel = value.FirstOrDefault().ZoneLabel,
                       DockZone = value.FirstOrDefault().DockZone,
                       SortOrder = value.FirstOrDefault().SortOrder,
                       ClassAttributeZoneID = value.FirstOrDefault().ClassAttributeZoneID,
                       // for not showing hidden field
                       CustomFields = value.FirstOrDefault().CustomFields is object ? value.FirstOrDefault().CustomFields.Where(x => x.IsHidden == false).ToList() : new List<CustomFieldVM>()
                   }).ToList();

                //Adding data from offline asset to the attribute grid values (CustomFieldData)
                if (asset.AssetClassData is object)
                {
                    // Fields are sorted by SortOrder only inside this branch, so without asset
                    // class data they keep the order they were loaded in.
                    foreach (var zone in attributeZones)
                    {
                        if (zone.CustomFields is object)
                        {
                            zone.CustomFields = zone.CustomFields.OrderBy(arg => arg.SortOrder).ToList();
                        }

                        // CustomFields cannot be null here, because the grouping above substitutes
                        // an empty list.
                        foreach (var field in zone.CustomFields)
                        {
                            // Only the first class-data entry whose AttributeID equals the field's
                            // FieldID is copied as the field's value.
                            var newfield = asset.AssetClassData.FirstOrDefault(a => a.AttributeID == field.FieldID);
                            if (newfield is object)
                            {
                                field.CustomFieldData.Add(new CustomFieldDataVM()
                                {
                                    FieldDataID = newfield.AssetClassDataID,
                                    FieldID = field.FieldID,
                                    FieldValue = newfield.DataValue,
                                    RecordID = newfield.AssetID
                                });
                            }
                        }
                    }
                }


                return attributeZones.OrderBy(a => a.SortOrder).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The recursive query starts at categoryId and repeatedly adds rows whose parent is
        /// already in the set, so children at any depth are included. For example, 5 with children
        /// 7 and 9 and grandchild 11 gives [5, 7, 9, 11]. An ID with no row gives an empty list.
        /// The query does not filter by domain.
        /// </summary>
        public async Task<List<int>> GetCategoryHierarchy(int categoryId)
        {
            try
            {
                string query = @"WITH RECURSIVE categoryHierarchy (CategoryID,  ParentCategoryID) AS " +
                               "(" +
                               "    SELECT CategoryID,ParentCategoryID FROM CategoryDTO" +
                               "    WHERE CategoryID = ? " +
                               "UNION ALL" +
                               "    SELECT e.CategoryID, e.ParentCategoryID FROM CategoryDTO e " +
                               "    INNER JOIN categoryHierarchy eh ON e.ParentCategoryID = eh.CategoryID" +
                               ") " +
                               "SELECT CategoryID FROM categoryHierarchy";

                // Each result row maps into a CategoryDTO with only CategoryID and
                // ParentCategoryID filled, which is enough to collect the IDs.
                var categories = await sqlDatabase.QueryAsync<CategoryDTO>(query, categoryId);

                var categoryHierarchy = new List<int>();
                categories.ForEach(c => categoryHierarchy.Add(c.CategoryID));

                return categoryHierarchy;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<int>> GetClassHierarchy(int classId)
        {
            try
            {
                // The same recursive walk as GetCategoryHierarchy, run over ClassDTO so the result
                // holds classId and all its descendant classes.
                string query = @"WITH RECURSIVE classHierarchy (ClassID,  ParentClassID) AS " +
                               "(" +
                               "    SELECT ClassID,ParentClassID FROM ClassDTO" +
                               "    WHERE ClassID = ? " +
                               "UNION ALL" +
                               "    SELECT e.ClassID, e.ParentClassID FROM ClassDTO e " +
                               "    INNER JOIN classHierarchy eh ON e.ParentClassID = eh.ClassID" +
                               ") " +
                               "SELECT ClassID FROM classHierarchy";

                var classes = await sqlDatabase.QueryAsync<ClassDTO>(query, classId);

                var classHierarchy = new List<int>();
                classes.ForEach(c => classHierarchy.Add(c.ClassID));

                return classHierarchy;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the preference on every call, so a domain switch applies to the next query. When
        /// no domain is stored, the default of 0 is used.
        /// </summary>
        private Expression<Func<AssetDTO, bool>> GetDomainPredicate()
        {
            int domainID = Preferences.Get("DomainID", 0);
            return a => a.DomainID == domainID;
        }

        #region Offline repository

        /// <summary>
        /// Inserts all assets in one transaction, so a failure stores none of them. Existing
        /// AssetIDs are not checked, so rows can be duplicated.
        /// </summary>
        public async Task OL_SaveAllAsync(IEnumerable<OL_AssetListVM> offlineAssetVM)
        {
            try
            {
                List<AssetDTO> assets = offlineAssetVM.Select(Mappers.AssetInventoryMappers.Map_OL_AssetListVM_AssetDTO).ToList();
                await sqlDatabase.InsertAllAsync(assets, runInTransaction: true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// bulk inserts attributes into database
        /// </summary>
        public async Task OL_SaveAttributesAsync(List<ClassAttributeZoneVM> attributes)
        {
            try
            {
                sqlDatabase.Table<ClassAttributeDTO>();
                List<ClassAttributeDTO> classAttributes = attributes.Select(Mappers.LookupMappers.Map_ClassAttributeZoneVM_ClassAttributeDTO).ToList();

                await sqlDatabase.InsertAllAsync(classAttributes, runInTransaction: true);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Asset Count by Type and IDs e.g. ClassIDs
        /// </summary>
        public async Task<int> OL_AssetCount(List<int> Ids, string type = "location")
        {
            try
            {
                int DomainID = Preferences.Get("DomainID", 0);
                string query = string.Empty;
                var args = new List<object>();
                switch (type.Trim().ToLower())
                {
                    case "location":
                        // The IDs are written into the SQL text as integers, and only the domain
                        // is passed as a parameter.
                        query = $"SELECT * FROM AssetDTO WHERE CategoryID IN ({string.Join(",", Ids)}) AND IsActive AND DomainID = ?";
                        args.Add(DomainID);
                        break;
                    case "class":
                        query = $"SELECT * FROM AssetDTO WHERE ClassID IN ({string.Join(",", Ids)}) AND IsActive";
                        break;
                }

                var count = await sqlDatabase.QueryAsync<AssetDTO>(query, args.ToArray());
                return count.Count;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the recently updated asset detail from unsynced update
        /// </summary>
        /// <returns>The offline asset list.</returns>
        public async Task<IList<AssetListVM>> FetchOfflineAssetList()
        {
            IList<AssetListVM> assetList = new List<AssetListVM>();

            var queues = await sqlDatabase.Table<QueueDTO>()
                .Where(q => q.EntityType == EntityType.AssetInventory && q.Status == Status.Pending)
                .ToListAsync();

            foreach (var item in queues)
            {
                var asset = await sqlDatabase.Table<AssetDTO>()
                    .Where(r => r.AssetID == item.TempID)
                    .FirstOrDefaultAsync();

                if (asset != null)
                    assetList.Add(AssetInventoryMappers.Map_AssetDTO_AssetListVM(asset));
            }

            return assetList;
        }

        #endregion
        #endregion
    }
}
