/*
 * Runs the asset inventory operations of the mobile client, switching each call between REST
 * endpoints on ApiService and local SQLite repositories according to Config.IS_OFFLINE. Offline
 * writes are recorded as QueueRepository entries and mirrored into the local asset and work order
 * tables, so later offline reads and reading checks see them. Online reads of one asset are
 * enriched in a fixed order: class attribute zones merged with the asset's stored values,
 * remaining useful life, then a thumbnail. Paged list calls also gather every applied filter into
 * the result's AppliedFilter map for display. The OL_ loader methods fill the local cache from the
 * server that the offline branches later read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Models.Common;
using WelveVo.Services;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using System.Net;
using WelveVo.Models.GIS;
using Xamarin.Essentials;
using WelveVo.Models.AssetInventory;
using WelveVo.Repository;
using WelveVo.Entities;
using WelveVo.Mappers;
using SQLite;
using System.Net.Http;
using WelveVo.Models.WorkOrder;
using FluentValidation.Results;


namespace WelveVo.Services
{
    /// <summary>
    /// A lazily created singleton whose instances all share the same API client and repository
    /// singletons, so it holds no per-call state of its own.
    /// </summary>
    public class AssetInventoryService
    {
        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        private static AssetInventoryService _Instance;

        public static AssetInventoryService Instance
        {
            get
            {
                // The first read creates the service and later reads return that same object; the
                // constructor stays public, so code calling it directly gets a separate instance.
                if (_Instance == null)
                {
                    _Instance = new AssetInventoryService();
                }
                return AssetInventoryService._Instance;
            }
        }

        /// <summary>
        /// Each field is filled once in the constructor from the matching singleton, and every
        /// method below reaches the server or the local database only through these.
        /// </summary>
        private ApiService apiService;
        private AssetRepository assetRepository;
        private WorkOrderRepository workOrderRepository;
        private QueueRepository queueRepository;
        private LookupRepository lookupRepository;

        /// <summary>
        /// Takes the Instance of each collaborator, so two AssetInventoryService objects still
        /// share one API client and one set of repositories.
        /// </summary>
        public AssetInventoryService()
        {
            this.apiService = ApiService.Instance;
            this.assetRepository = AssetRepository.Instance;
            this.queueRepository = QueueRepository.Instance;
            this.lookupRepository = LookupRepository.Instance;
            this.workOrderRepository = WorkOrderRepository.Instance;
        }

        /// <summary>
        /// Asks the asset repository to set up its tables, which the offline branches and
        /// RefreshAsset read and write.
        /// </summary>
        public async Task Init()
        {
            // The catch only rethrows with a bare throw, so callers see the original exception and
            // stack; most methods below follow the same pattern.
            try
            {
                await this.assetRepository.InitTables();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Return next asset number from the server.
        /// </summary>
        /// <param name="classID">{Integer} identifier for the class.</param>
        /// <returns>AutoNumberFormatVM</returns>
        public async Task<AutoNumberFormatVM> GetNextNumber(int classID)
        {
            // Returns the number to offer for a new asset of the given class, from the server when
            // online.
            try
            {
                AutoNumberFormatVM autoNumberFormat = new AutoNumberFormatVM();
                // Offline there is no server to allocate a number, so a label "Offline-" plus a
                // value from 100 to 998 is built (Random.Next excludes its upper bound), with
                // IsLocked and AutoGenerate set so the form treats it as generated.
                if (Config.IS_OFFLINE)
                {
                    Random random = new Random();
                    autoNumberFormat.NextID = String.Format("Offline-{0}", random.Next(100, 999));
                    autoNumberFormat.IsLocked = true;
                    autoNumberFormat.AutoGenerate = true;
                    return autoNumberFormat;
                }
                // The class id is appended to the path, for example classID 12 calls
                // ".../NextNumber/12".
                return await this.apiService.GetAsync<AutoNumberFormatVM>("/api/mobile/AssetInventory/NextNumber/" + classID.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch asset list for the given data source request, sort criteria.
        /// </summary>
        /// <param name="request">{Object} Data Source request object.</param>
        /// <param name="sortBy">{string} Name of the field to sort by.</param>
        /// <param name="sortDir">{string} Sort direction [asc/desc].</param>
        /// <param name="searchFilter">{string} filter by Number and Description.</param>
        /// <returns>DataSourceResult</returns>
        public async Task<DataSourceResult> FetchPagedAssets(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "", bool isUnsynced = false)
        {
            // Both branches end by passing the result through BuildSelectedFilters, so the caller
            // always gets the page of assets plus the AppliedFilter map describing the active
            // filters.
            try
            {
                DataSourceResult assetDataSource;
                if (Config.IS_OFFLINE)
                {
                    // Offline the sort travels on the request itself for the repository to read;
                    // any sortDir other than exactly "asc", including null or "ASC", sorts
                    // descending.
                    request.Sort = new SortDescriptor { Member = sortBy, SortDirection = sortDir == "asc" ? ListSortDirection.Ascending : ListSortDirection.Descending };
                    DataSourceResult assetsResult = await assetRepository.FetchAsync(request, isUnsynced, searchFilter);
                    // The search text is also passed here so it appears among the applied
                    // filters. Online it is already in CustomFilters with FilterType "Search".
                    assetDataSource = BuildSelectedFilters(request, assetsResult, searchFilter);
                }
                else
                {
                    // The search text becomes one OR group of two Contains items on AssetNumber
                    // and AssetName; the request object is changed in place, so each call with
                    // search text on the same request appends another group.
                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        request.CustomFilters.Add(new EntityFilter
                        {
                            IsSearchFilter = true,
                            Logic = "OR",
                            CustomFilters = new List<EntityFilterItem>
                            {
                                new EntityFilterItem{ Property = new string[] { "AssetNumber" }, Operator = OperatorComparer.Contains, Value = searchFilter, FilterType= "Search", FilterName = searchFilter},
                                new EntityFilterItem{ Property = new string[] { "AssetName" }, Operator = OperatorComparer.Contains, Value = searchFilter, FilterType= "Search", FilterName = searchFilter}
                            }
                        });
                    }

                    // The whole request, filters included, goes in the JSON body while the sort
                    // goes in the query string.
                    string json = JsonConvert.SerializeObject(request);
                    DataSourceResult datasourceResult = await this.apiService.PostAsync<DataSourceResult>("/api/mobile/Assetinventory/Phone/PagedList?sortBy=" + sortBy + "&sortDirection=" + sortDir, json);
                    // Data arrives as loosely typed JSON; serializing it and reading it back
                    // converts it into AssetListVM objects.
                    IEnumerable<AssetListVM> assets = JsonConvert.DeserializeObject<IEnumerable<AssetListVM>>(JsonConvert.SerializeObject(datasourceResult.Data));
                    // BuildSelectedFilters returns the object it is given, so assetDataSource and
                    // datasourceResult are the same instance and the typed list assigned just
                    // below is what the caller receives.
                    assetDataSource = BuildSelectedFilters(request, datasourceResult);
                    datasourceResult.Data = assets.ToList();

                }
                return assetDataSource;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch filters for the given data source request, sort criteria.
        /// </summary>
        /// <param name="request">{Object} Data Source request object.</param>
        /// <param name="result">{Object} Data Source result object contains applied filters.</param>
        /// <param name="searchFilter">{string} filter by Number and Description.</param>
        /// <param name="filterType">{string} filter by type of tree [location, class, category].</param>
        /// <returns>DataSourceResult</returns>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, DataSourceResult result, string searchFilter = null, string filterType = null)
        {
            // Records every active filter in result.AppliedFilter, keyed by filter type and
            // mapping each filter id or value to its display name; the same result object is
            // returned.
            if (request.CustomFilters.Any())
            {
                // Items of all filter groups are flattened into one sequence, so grouping and
                // OR/AND logic play no part here.
                foreach (var filterItem in request.CustomFilters.SelectMany(s => s.CustomFilters))
                {
                    // Items with both a name and a type are listed under their type; otherwise the
                    // first property name becomes the key and the value serves as id and name. For
                    // Property ["Status"] and Value "Active" this adds
                    // AppliedFilter["Status"]["Active"] = "Active" and stamps the item with that
                    // name and type. An item with an empty Property array makes First throw.
                    if (!string.IsNullOrWhiteSpace(filterItem.FilterName) && !string.IsNullOrWhiteSpace(filterItem.FilterType))
                    {
                        AddAppliedFilter(filterItem.FilterType, filterItem.Value, filterItem.FilterName, result);
                    }
                    else
                    {
                        AddAppliedFilter(filterItem.Property.First(), filterItem.Value, filterItem.Value, result);
                        filterItem.FilterName = filterItem.Value;
                        filterItem.FilterType = filterItem.Property.First();
                    }
                }
            }
            // Tree selections are listed under the filterType argument; when it is null, as in the
            // calls from FetchPagedAssets, AddAppliedFilter skips them because the key is empty.
            if (request.TreeFilters.Any())
            {
                foreach (TreeVM treeFilter in request.TreeFilters)
                {
                    // Tree nodes without display text are left out of the applied filters.
                    if (!string.IsNullOrEmpty(treeFilter.text))
                    {
                        AddAppliedFilter(filterType, treeFilter.id.ToString(), treeFilter.text, result);
                    }
                }
            }
            // Offline the search text arrives only through this argument; online it is already
            // listed under "Search" from CustomFilters, and the duplicate-id check in
            // AddAppliedFilter keeps one entry if both happen.
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }
            return result;
        }

        /// <summary>
        /// Adds one id-to-name entry under the given key, creating the inner dictionary on first
        /// use; a null or empty key is ignored, filterId must not be null since ToString is called
        /// on it, and for a repeated id the first name stays.
        /// </summary>
        public void AddAppliedFilter(string key, string filterId, string filterName, DataSourceResult result)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (result.AppliedFilter.ContainsKey(key))
                {
                    var filters = result.AppliedFilter[key];
                    if (!filters.Keys.Contains(filterId.ToString()))
                    {
                        filters.Add(filterId.ToString(), filterName);
                    }
                }
                else
                {
                    var filters = new Dictionary<string, string>();
                    filters.Add(filterId.ToString(), filterName);
                    result.AppliedFilter.Add(key, filters);
                }
            }
        }

        /// <summary>
        /// Returns the attribute zones of a class, each carrying its custom fields, with the
        /// asset's stored values attached to matching fields.
        /// </summary>
        public async Task<List<ClassAttributeZoneVM>> GetClassAttributes(int ClassId, AssetVM asset)
        {
            try
            {
                // Offline the zones and values come from the local copy cached by
                // OL_AssetClassAttributes.
                if (Config.IS_OFFLINE)
                {
                    return (await assetRepository.FetchAttributeZones(ClassId, asset)).ToList();
                }

                // Zones are grouped by DockZone and each group keeps only its first entry's label,
                // order, id and visible fields; two entries with DockZone "Left" give one zone
                // built from the first of them. A null field list becomes an empty list.
                var attributeZones = (await this.apiService.GetAsync<List<ClassAttributeZoneVM>>("/api/mobile/LookUps/Phone/ClassAttributes/" + ClassId.ToString())).GroupBy(
                   c => c.DockZone,
                   customField => customField,
                   (key, value) => new ClassAttributeZoneVM
                   {
                       ZoneLabel = value.FirstOrDefault().ZoneLabel,
                       DockZone = value.FirstOrDefault().DockZone,
                       SortOrder = value.FirstOrDefault().SortOrder,
                       ClassAttributeZoneID = value.FirstOrDefault().ClassAttributeZoneID,
                       CustomFields = value.FirstOrDefault().CustomFields != null ? value.FirstOrDefault().CustomFields.Where(x => x.IsHidden == false).ToList() : new List<CustomFieldVM>()
                   }
                   );

                // Values are attached only when the asset carries stored class data.
                if (asset.AssetClassData != null)
                {
                    foreach (var attributeZone in attributeZones)
                    {
                        if (attributeZone.CustomFields != null)
                        {
                            attributeZone.CustomFields = attributeZone.CustomFields.OrderBy(arg => arg.SortOrder).ToList();
                        }

                        foreach (var field in attributeZone.CustomFields)
                        {
                            // A field takes the first stored row whose AttributeID equals its
                            // FieldID; its data id, value and asset id are copied into a new
                            // CustomFieldDataVM on the field.
                            AssetClassDataVM assetClassData = asset.AssetClassData.FirstOrDefault(a => a.AttributeID == field.FieldID);
                            if (assetClassData != null)
                            {
                                field.CustomFieldData.Add(new CustomFieldDataVM
                                {
                                    FieldDataID = assetClassData.AssetClassDataID,
                                    FieldID = field.FieldID,
                                    FieldValue = assetClassData.DataValue,
                                    RecordID = assetClassData.AssetID
                                });
                            }
                        }
                    }
                }

                // Zones are returned in SortOrder.
                return attributeZones.OrderBy(a => a.SortOrder).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the attributes of the first GIS feature only, by turning the attributes object
        /// into text and parsing that as a string-to-string map; a null asset or no features gives
        /// an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetAssetGISAttributes(AssetVM asset)
        {
            try
            {
                if (asset != null && asset.GISVariables != null && asset.GISVariables.features != null && asset.GISVariables.features.Any())
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.GISVariables.features[0].attributes.ToString());
                }
                return new Dictionary<string, string>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Always calls the server; there is no offline branch.
        /// </summary>
        public async Task<AssetShapeFileVM> GetAssetGISVariables(int assetID)
        {
            try
            {
                return await this.apiService.GetAsync<AssetShapeFileVM>("/api/mobile/AssetInventory/Phone/" + assetID.ToString() + "/GISVariables");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns edited custom field values back into class data rows for an online update: only
        /// the first value of each field is used, blank values are skipped, the value is trimmed ("
        /// 12 " becomes "12"), and the existing FieldDataID is carried along.
        /// </summary>
        private ICollection<AssetClassDataVM> UpdateCustomFields(int assetId, IEnumerable<ClassAttributeZoneVM> classAttributeZoneVM)
        {
            var assetClassData = new List<AssetClassDataVM>();
            foreach (var attributeZone in classAttributeZoneVM)
            {
                foreach (var customField in attributeZone.CustomFields)
                {
                    var customFieldData = customField.CustomFieldData.FirstOrDefault();
                    if (customFieldData != null && !string.IsNullOrEmpty(customFieldData.FieldValue))
                    {
                        var assetClassDataVM = new AssetClassDataVM
                        {
                            AttributeID = customField.FieldID,
                            AssetID = assetId,
                            DataValue = customFieldData.FieldValue.Trim(),
                            AssetClassDataID = customFieldData.FieldDataID
                        };
                        assetClassData.Add(assetClassDataVM);
                    }
                }
            }
            return assetClassData;
        }

        /// <summary>
        /// Offline returns the local asset with only useful life computed; online fetches the asset
        /// and then adds attribute zones, remaining useful life and a thumbnail in that order.
        /// </summary>
        public async Task<AssetVM> GetAsset(int assetId)
        {
            try
            {
                AssetVM asset;
                if (Config.IS_OFFLINE)
                {
                    return await OL_GetAsset(assetId);
                }
                else
                {
                    asset = await this.apiService.GetAsync<AssetVM>("/api/mobile/assetinventory/" + assetId.ToString());
                    // GetClassAttributes needs the asset's ClassID and stored class data, so it
                    // runs after the asset is fetched.
                    asset.AttributeZones = await GetClassAttributes(asset.ClassID, asset);
                    asset.UsefulLife = CalculateUsefulLife(asset);
                    // An ImageId of 0 means no image is loaded; LoadImageAsync returns null on
                    // failure, so a missing thumbnail does not fail the whole call.
                    if (asset.ImageId != 0)
                        asset.Image = await this.LoadImageAsync(asset.AssetID, asset.ImageId);
                }
                return asset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create new asset
        /// </summary>
        /// <param name="assetVM">{AssetVM} asset view model</param>
        /// <returns>AssetVM</returns>
        public async Task<AssetVM> CreateAsset(AssetVM assetVM)
        {
            // Offline the returned asset is the queued local copy whose AssetID is the queue entry
            // id; online it is whatever the server returns.
            try
            {
                AssetVM updatedModel = new AssetVM();
                if (Config.IS_OFFLINE)
                {
                    AssetVM result = await OL_CreateAsset(assetVM);
                    updatedModel = result;
                }
                else
                {
                    // The notification call after the post is started on the thread pool and not
                    // awaited, so the caller gets the created asset before notifications finish
                    // and never sees their exceptions.
                    string json = JsonConvert.SerializeObject(assetVM);
                    AssetVM result = await this.apiService.PostAsync<AssetVM>("/api/mobile/AssetInventory", json);
                    updatedModel = result;
                    // fire notifications in the background to improve response time in UI
                    Task.Run(async () => { await TriggerNotifications(updatedModel.AssetID); });
                }
                return updatedModel;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Update asset
        /// </summary>
        /// <param name="assetVM">{AssetVM} asset view model</param>
        /// <returns>AssetVM</returns>
        public async Task<AssetVM> UpdateAsset(AssetVM assetVM)
        {
            try
            {
                // Offline the edit is queued, as the other records' edits are.
                if (Config.IS_OFFLINE)
                {
                    return await OL_UpdateAsset(assetVM);
                }
                AssetVM updatedAsset = new AssetVM();
                // AttributeZones must not be null here; when it has zones, the edited field values
                // are converted into AssetClassData before the asset is serialized.
                if (assetVM.AttributeZones.Any())
                {
                    assetVM.AssetClassData = UpdateCustomFields(assetVM.AssetID, assetVM.AttributeZones);
                }
                string json = JsonConvert.SerializeObject(assetVM);
                // The server's response replaces the edited model, so any ErrorMessage it sets
                // reaches the caller.
                AssetVM result = await this.apiService.PutAsync<AssetVM>("/api/mobile/AssetInventory", json);
                updatedAsset = result;

                // Attribute zones are reloaded only when the server reports no error, so a failed
                // update comes back without zones.
                if (string.IsNullOrEmpty(updatedAsset.ErrorMessage))
                {
                    updatedAsset.AttributeZones = await GetClassAttributes(updatedAsset.ClassID, updatedAsset);
                }
                // fire notifications in the background to improve response time in UI
                Task.Run(async () => { await TriggerNotifications(updatedAsset.AssetID, updatedAsset.OldEntity); });
                // The notification task started above receives the server's OldEntity text as its
                // request body and runs without being awaited.
                return updatedAsset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Delete asset
        /// </summary>
        /// <param name="assetID">{Integar} asset identifier</param>
        public async Task DeleteAsset(int assetID)
        {
            try
            {
                // Deletes on the server only; offline there is no queued delete in this method.
                await this.apiService.DeleteAsync<String>("/api/mobile/AssetInventory/" + assetID.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Check whether the asset can be deleted
        /// </summary>
        /// <param name="assetID">{Integar} asset identifier</param>
        public async Task<bool> CanDeleteAsset(int assetID)
        {
            try
            {
                // Asks the server whether the asset may be deleted; the answer comes back as a
                // boolean.
                return await this.apiService.GetAsync<bool>("/api/mobile/AssetInventory/CanDelete/" + assetID.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts oldEntity as the raw request body, an empty string when the caller passes none.
        /// </summary>
        public async Task TriggerNotifications(int AssetID, string oldEntity = "")
        {
            try
            {
                await this.apiService.PostAsync<String>("/api/mobile/AssetInventory/FireNotifications/" + AssetID.ToString(), oldEntity);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetch category list with child nodes.
        /// </summary>
        /// <param name="parentCategoryId">{int?} identifier for parent category, if null first level categories returned.</param>
        /// <returns>IList<TreeVM></returns>
        public async Task<IList<TreeVM>> GetCategories(int? parentCategoryId = null)
        {
            // Returns the child category nodes of a parent, or the first level when the parent is
            // null.
            try
            {
                List<TreeVM> categoryTreeVM = new List<TreeVM>();
                if (Config.IS_OFFLINE)
                {
                    categoryTreeVM = await assetRepository.GetCategories(parentCategoryId);
                }
                else
                {
                    // Online a null parent is sent as 0 in the path; offline the null is passed
                    // through to the repository.
                    int parentId = parentCategoryId.HasValue ? parentCategoryId.Value : 0;
                    var treeVM = await this.apiService.GetAsync<TreeVM>("/api/mobile/LookUps/Phone/TreeView/Category/" + parentId.ToString());
                    // Only the items of the returned root node are handed back.
                    categoryTreeVM = treeVM.items;
                }
                return categoryTreeVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch class list with child nodes.
        /// </summary>
        /// <param name="parentClassId">{int?} identifier for parent class, if null first level classes returned.</param>
        /// <returns>List<TreeVM></returns>
        public async Task<List<TreeVM>> GetClasses(int? parentClassId = null)
        {
            // Works like GetCategories over the class tree: a null parent becomes 0 online and the
            // items of the returned node are returned.
            try
            {
                var treeVM = new List<TreeVM>();
                if (Config.IS_OFFLINE)
                {
                    treeVM = await assetRepository.GetClasses(parentClassId);
                }
                else
                {
                    int parentId = parentClassId.HasValue ? parentClassId.Value : 0;
                    var result = await this.apiService.GetAsync<TreeVM>("/api/mobile/LookUps/Phone/TreeView/Class/" + parentId.ToString());
                    treeVM = result.items;
                }
                return treeVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch the number of assets for the given tree node.
        /// </summary>
        /// <param name="treeType">{string} type of tree [location, class].</param>
        /// <param name="typeID">{int} identifier for the tree node.</param>
        /// <returns>int</returns>
        public async Task<int> GetAssetCount(string treeType, int typeID)
        {
            // Offline the count is computed from the local tree by OL_AssetCount; online treeType
            // and typeID form the path.
            try
            {
                if (Config.IS_OFFLINE)
                {
                    return await OL_AssetCount(treeType, typeID);
                }
                return await this.apiService.GetAsync<int>("/api/mobile/AssetInventory/Phone/AssetCount/" + treeType + "/" + typeID.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch the last readings of the asset, newest first.
        /// </summary>
        /// <param name="assetId">{int} identifier for the asset.</param>
        /// <returns>List<AssetReadingVM></returns>
        public async Task<IList<AssetReadingVM>> GetLastReading(int assetId)
        {
            try
            {
                // Readings come only from the server; a null response is returned as null,
                // otherwise the list is reordered newest first.
                var apiEndPoint = "/api/mobile/AssetInventory/" + assetId.ToString() + "/LastReading";
                var assetReadings = await this.apiService.GetAsync<IList<AssetReadingVM>>(apiEndPoint);
                if (assetReadings != null)
                {
                    assetReadings = assetReadings.OrderByDescending(arg => arg.ReadingDate).ToList();
                }
                return assetReadings;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create new meter reading
        /// </summary>
        /// <param name="assetReadingVM">{AssetReadingVM} meter reading view model</param>
        public async Task CreateMeterReading(AssetReadingVM assetReadingVM)
        {
            try
            {
                // Offline the reading is queued and attached to its work order asset by
                // OL_CreateMeterReading, and the method returns without calling the server.
                if (Config.IS_OFFLINE)
                {
                    await OL_CreateMeterReading(assetReadingVM);
                    return;
                }
                string json = JsonConvert.SerializeObject(assetReadingVM);
                var result = await this.apiService.PostAsync<AssetReadingVM>("/api/mobile/AssetInventory/Reading", json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Update the asset readings. 
        /// </summary>
        /// <param name="assetReadingID">{Integer} identifier for the meter reading detail.</param>
        /// <param name="assetReadingVM">{AssetReadingVM} meter reading view model</param>
        public async Task UpdateAssetReading(int assetReadingID, AssetReadingVM assetReadingVM)
        {
            try
            {
                // Online only; the id in the path selects the reading and the body holds the new
                // values.
                string json = JsonConvert.SerializeObject(assetReadingVM);
                var result = await this.apiService.PutAsync<AssetReadingVM>("/api/mobile/AssetInventory/Reading/" + assetReadingID.ToString(), json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Delete Meter Reading
        /// </summary>
        /// <param name="assetID">{Integar} asset identifier</param>
        /// <param name="assetReadingId">{Integar} asset meter reading identifier</param>
        public async Task<bool> DeleteAssetReading(int assetID, int assetReadingId)
        {
            try
            {
                // Returns the server's boolean for the delete.
                return await this.apiService.DeleteAsync<bool>("/api/mobile/AssetInventory/" + assetID.ToString() + "/Reading/" + assetReadingId.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Validate Asset Reading
        /// </summary>
        /// <param name="assetReadingVM">{assetReadingVM} meter reading details.</param>
        /// <returns>MAssetReadingValidVM</returns>
        public async Task<MAssetReadingValidVM> ValidateAssetReading(AssetReadingVM assetReadingVM)
        {
            try
            {
                // Offline the checks of OL_ValidateReading run against the local asset, meter
                // types and work order.
                if (Config.IS_OFFLINE)
                {
                    return await OL_ValidateReading(assetReadingVM);
                }
                string json = JsonConvert.SerializeObject(assetReadingVM);
                return await apiService.PostAsync<MAssetReadingValidVM>("/api/mobile/AssetInventory/ValidateAssetReading", json);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task ResetMeterType(int assetID, IList<LookupVM> meterType)
        {
            try
            {
                IList<MeterTypeVM> meterTypes = new List<MeterTypeVM>();
                // Each selected meter type lookup is converted with the mapper, and the whole list
                // is posted in one request.
                foreach (LookupVM meterTypeLookup in meterType)
                {
                    meterTypes.Add(AssetInventoryMappers.Map_MeterTypeVM_LookupVM(meterTypeLookup));
                }
                string json = JsonConvert.SerializeObject(meterTypes);
                var result = await this.apiService.PostAsync<String>("/api/mobile/AssetInventory/" + assetID.ToString() + "/ResetReading/", json);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task UpdateMeterReadingWOAssets(IList<AssetReadingVM> assetReadings)
        {
            try
            {

                // Sends all readings in a single PUT instead of one call per reading.
                string json = JsonConvert.SerializeObject(assetReadings);
                var result = await this.apiService.PutAsync<bool>("/api/mobile/AssetInventory/MeterReadingWOAssets/", json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task UpdateNextReading(List<WOAssetsWithPMDetailsVM> assetWithPMs)
        {
            try
            {

                // Sends all work order assets with their PM details in a single PUT.
                string json = JsonConvert.SerializeObject(assetWithPMs);
                var result = await this.apiService.PutAsync<bool>("/api/mobile/AssetInventory/UpdateNextReading/", json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<AssetVM> CreateChildAsset(AssetVM assetVM)
        {
            try
            {
                // Posts the child asset, then returns the parent freshly loaded through GetAsset;
                // ParentAssetID must have a value or reading Value throws.
                string json = JsonConvert.SerializeObject(assetVM);

                var result = await this.apiService.PostAsync<AssetVM>("/api/mobile/AssetInventory", json);
                return await GetAsset(assetVM.ParentAssetID.Value);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<AssetVM> AttachChildAssets(int assetId, List<int> assetIds)
        {
            try
            {
                var json = JsonConvert.SerializeObject(assetIds);
                // The server returns a set of assets; the one whose id equals assetId is returned,
                // or null when it is not in that set.
                var assets = await this.apiService.PostAsync<IEnumerable<AssetVM>>("/api/mobile/AssetInventory/" + assetId.ToString() + "/ChildAssets", json);
                return assets.FirstOrDefault(a => a.AssetID == assetId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<AssetVM> DeleteChildAsset(int assetId, int childAssetId)
        {
            try
            {
                // After the delete the parent is loaded again through GetAsset, which follows the
                // offline branch when Config.IS_OFFLINE is set.
                var assets = await this.apiService.DeleteAsync<IEnumerable<AssetVM>>("/api/mobile/AssetInventory/" + assetId.ToString() + "/ChildAssets/" + childAssetId.ToString());
                return await GetAsset(assetId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Check whether the scancode number is used by another asset
        /// </summary>
        /// <param name="scanCodeNumber">Scan code number</param>
        /// <param name="assetID"> id of asset to excluded</param>
        /// <returns>Boolean</returns>
        public async Task<bool> CheckIfScanCodeExists(string scanCodeNumber, int assetID)
        {
            try
            {
                // Returns true when another asset than assetID already uses the scan code; the
                // scan code is placed into the path as given.
                return await this.apiService.GetAsync<bool>("/api/mobile/AssetInventory/ScanCodeExists/" + scanCodeNumber + "/" + assetID.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch asset information by scancode Number
        /// </summary>
        /// <param name="scanCodeNumber">Scan code number</param>

        public async Task<AssetVM> GetAssetByScanCodeNumber(string scanCodeNumber)
        {
            // Offline an unknown scan code yields an empty AssetVM rather than null; online the
            // asset is enriched like GetAsset.
            try
            {
                AssetVM asset = new AssetVM();
                if (Config.IS_OFFLINE)
                {
                    asset = await OL_GetAssetByScanCodeNumber(scanCodeNumber);
                }
                else
                {
                    // The scan code is URL-encoded because it travels as a query value.
                    asset = await this.apiService.GetAsync<AssetVM>(string.Format("/api/mobile/assetinventory/SearchByScanCodeNumber?scanCodeNumber={0}", WebUtility.UrlEncode(scanCodeNumber)));
                    asset.AttributeZones = await GetClassAttributes(asset.ClassID, asset);
                    asset.UsefulLife = CalculateUsefulLife(asset);
                    if (asset.ImageId != 0)
                        asset.Image = await this.LoadImageAsync(asset.AssetID, asset.ImageId);
                }
                return asset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to calculate Replacement Cost
        /// </summary>
        public double CalculateReplaceCost(int ClassID, double? ReplCost, double? PurchaseCost, DateTime? PurchaseDate)
        {
            // Computes a replacement cost by compounding the purchase cost at the class inflation
            // rate over whole calendar years since purchase. With cost 1000, inflation 2 and three
            // years, the result is 1000 × 1.02³ = 1061.208.
            var purchaseDate = PurchaseDate.HasValue ? PurchaseDate.Value.ToString() : null;
            double replacementCost = 0;
            double inflation = 0;
            int noOfYears = 0;
            // The class is looked up in the cached master lookups, matching the current domain or
            // a class with no domain.
            ClassVM classVM = Config.MasterLookups.Classes.Where(c => c.ClassID == ClassID && (c.DomainID == Config.DomainID || c.DomainID == null)).FirstOrDefault();
            // The else belongs to the inner if: a class found without an inflation value uses 2
            // percent, while no class found leaves inflation at 0.
            if (classVM != null)
                if (classVM.InflationValue != null)
                    inflation = classVM.InflationValue ?? 0;
                else
                    inflation = 2;

            // Years are the difference of calendar years only, so a purchase late in the previous
            // year already counts as one year.
            if (purchaseDate != null)
                noOfYears = (DateTime.Now.Year - Convert.ToDateTime(purchaseDate).Year);

            // A null PurchaseCost always gives 0; a cost of 0 or less falls back to ReplCost,
            // which becomes 0 when it is null.
            if (PurchaseCost != null)
            {
                if ((PurchaseCost ?? 0) > 0)
                    replacementCost = Convert.ToDouble(PurchaseCost) * Math.Pow(1 + (inflation / 100), noOfYears);
                else
                    replacementCost = Convert.ToDouble(ReplCost);
            }
            return replacementCost;
        }

        /// <summary>
        /// Call API to WorkOrderAsset Attach to Asset.
        /// </summary>
        /// <param name="assetId">{int} identifier for the asset to attach INs to.</param>
        /// <param name="workOrders">{List<int>} INs</param>
        /// <returns>AssetVM</returns>
        public async Task<AssetVM> AttachWorkOrderToAsset(int assetId, List<int> workOrders)
        {
            try
            {
                // The work order ids are posted as a JSON array and the server returns the updated
                // asset.
                string json = JsonConvert.SerializeObject(workOrders);
                var apiUrl = "/api/mobile/assetinventory/" + assetId.ToString() + "/AddWorkOrders";
                return await this.apiService.PostAsync<AssetVM>(apiUrl, json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the remaining years of useful life, never negative. Without a positive
        /// RevisedUsefulLife it counts from the install year: UsefulLife 20, installed in year Y
        /// and current year Y+9 gives 11. Otherwise it counts RevisedUsefulLife from
        /// AssessmentYear. A null value in the sum makes the comparison false, giving 0.
        /// </summary>
        public int? CalculateUsefulLife(AssetVM assetVM)
        {
            int usefulLife = 0;
            int currentYear = DateTime.UtcNow.Year;
            // A missing InstallDate becomes 1 January 1753, and any date in the year 1753 is
            // treated as no install date with year 0, which makes the base case 0 for any
            // realistic useful life.
            DateTime installDate = (assetVM.InstallDate ?? new DateTime(1753, 1, 1));
            int installYear = installDate.Year == 1753 ? 0 : installDate.Year;
            if (!assetVM.RevisedUsefulLife.HasValue || assetVM.RevisedUsefulLife <= 0)
                usefulLife = assetVM.UsefulLife + installYear > currentYear ? (assetVM.UsefulLife + installYear - currentYear) ?? 0 : 0;
            else
                usefulLife = assetVM.RevisedUsefulLife + assetVM.AssessmentYear >= currentYear ? (assetVM.RevisedUsefulLife + assetVM.AssessmentYear - currentYear) ?? 0 : 0;
            return usefulLife;
        }

        /// <summary>
        /// Method to load the image.
        /// </summary>
        /// <param name="assetID">{int} identifier for the asset.</param>
        /// <param name="imageID">{int} identifier for the image.</param>
        /// <returns>byte[]</returns>
        public async Task<byte[]> LoadImageAsync(int assetID, int imageID)
        {
            // Loads the thumbnail of the asset image; the random rnd value makes each request URL
            // differ, and any failure returns null instead of throwing.
            try
            {
                string apiEndpoint = "/Documents/Image/" + assetID.ToString() + "/" + imageID.ToString() + "?isThumbnail=true&rnd=" + new Random().Next().ToString();
                byte[] result = await this.apiService.GetByteAsync<byte[]>(apiEndpoint);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Method to load the full image.
        /// </summary>
        /// <param name="assetID">{int} identifier for the asset.</param>
        /// <param name="imageID">{int} identifier for the image.</param>
        /// <returns>byte[]</returns>
        public async Task<byte[]> LoadFullImageAsync(int assetID, int imageID)
        {
            // Same endpoint as LoadImageAsync but for the full image, and failures are rethrown
            // instead of giving null.
            try
            {
                string apiEndpoint = "/Documents/Image/" + assetID.ToString() + "/" + imageID.ToString() + "?isThumbnail=false&rnd=" + new Random().Next().ToString();
                byte[] result = await this.apiService.GetByteAsync<byte[]>(apiEndpoint);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves the given asset into the local store through the repository.
        /// </summary>
        public async Task RefreshAsset(AssetVM assetVM)
        {
            await this.assetRepository.SaveReloadedAsset(assetVM);
        }

        public async Task ReLoadAssets(SettingVM setting)
        {
            try
            {
                // Posts the settings object to the asset inventory endpoint and then has the
                // repository set up its tables again.
                string json = JsonConvert.SerializeObject(setting);
                var datasourceResult = await apiService.PostAsync<IList<AssetVM>>("/api/mobile/assetinventory", json);
                await assetRepository.InitTables();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads one page of the offline asset list into the local store; on the first call it then
        /// loads every remaining page itself.
        /// </summary>
        public async Task OL_LoadAssets(DataSourceRequest request, bool isFirstRequest)
        {
            try
            {
                string json = JsonConvert.SerializeObject(request);
                var datasourceResult = await apiService.PostAsync<DataSourceResultVM<OL_AssetListVM>>("/api/mobile/assetinventory/offlineassetlist", json);
                // Nothing is saved and no further pages are requested when the server returns null
                // or a Total of 0.
                if (datasourceResult != null && datasourceResult.Total > 0)
                {
                    await assetRepository.SaveReloadedAssetList(datasourceResult.Data);
                    if (isFirstRequest)
                    {
                        // Page count is a rounded-up division: Total 250 with PageSize 100 gives 2
                        // full pages plus a residue of 50, so 3 pages, and pages 2 and 3 are
                        // fetched next. PageSize must be positive.
                        int residue = datasourceResult.Total % request.PageSize;
                        int woPageCount = datasourceResult.Total / request.PageSize;
                        woPageCount = (woPageCount + (residue == 0 ? 0 : 1));
                        for (int i = 2; i <= woPageCount; i++)
                        {
                            request.Page = i;
                            // Follow-up calls pass false so they do not start another round; they
                            // reuse and change the same request, whose Page ends at the last page.
                            await OL_LoadAssets(request, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task OL_LoadAssets()
        {
            try
            {
                // Fetches the whole offline asset list in one GET and saves it through
                // OL_SaveAllAsync.
                var assets = await apiService.GetAsync<IList<OL_AssetListVM>>("/api/mobile/assetinventory/offlineassetlist");
                await assetRepository.OL_SaveAllAsync(assets);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task OL_AssetClassAttributes()
        {
            try
            {
                // Fetches the attribute zones of all classes at once, which the offline branch of
                // GetClassAttributes later reads.
                var classAttributes = await apiService.GetAsync<List<ClassAttributeZoneVM>>("/api/mobile/LookUps/Phone/ClassAttributes");
                await assetRepository.OL_SaveAttributesAsync(classAttributes);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<AssetVM> OL_GetAssetByScanCodeNumber(string scanCodeNumber)
        {
            try
            {
                // A code matches an asset whose number, name or scan code equals it exactly, and
                // the first match found is mapped.
                var assetDTO = await assetRepository.GetAsync(t => t.AssetNumber == scanCodeNumber || t.AssetName == scanCodeNumber || t.ScanCodeNumber == scanCodeNumber);
                if (assetDTO == null)
                {
                    return new AssetVM();
                }
                return AssetInventoryMappers.Map_OL_AssetDTO_AssetListVM(assetDTO);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends a comment to the local copy of the asset and saves it; returns false when the
        /// asset is not stored locally, and the asset's Comments must not be null.
        /// </summary>
        public async Task<bool> OL_AddComment(CommentsVM comment)
        {
            try
            {
                AssetVM asset = await OL_GetAsset(comment.EntityId);
                if (asset == null)
                {
                    return false;
                }
                var comments = asset.Comments.ToList();
                comments.Add(comment);
                asset.Comments = comments;
                await assetRepository.UpdateAsync(asset);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the asset from the local store and fills in remaining useful life; a missing asset
        /// is returned as null.
        /// </summary>
        private async Task<AssetVM> OL_GetAsset(int assetId)
        {
            try
            {
                var asset = await assetRepository.GetAsync(assetId);
                if (asset != null)
                {
                    asset.UsefulLife = CalculateUsefulLife(asset);
                }
                return asset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts local assets under a tree node; treeType is trimmed and compared
        /// case-insensitively, and anything other than "location" or "class", or an empty value,
        /// gives 0.
        /// </summary>
        public async Task<int> OL_AssetCount(string treeType, int typeID)
        {
            try
            {
                List<int> typeIds = new List<int>();
                int count = 0;
                if (!string.IsNullOrEmpty(treeType))
                {
                    switch (treeType.Trim().ToLower())
                    {
                        case "location":
                            // For "location" the ids come from the repository's category tree
                            // under typeID and are counted with treeType "location".
                            typeIds = (await assetRepository.GetCategories(typeID)).Select(arg => arg.id).ToList();
                            count = await assetRepository.OL_AssetCount(typeIds, treeType);
                            break;
                        case "class":
                            // For "class" the ids come from the class tree under typeID.
                            typeIds = (await assetRepository.GetClasses(typeID)).Select(arg => arg.id).ToList();
                            count = await assetRepository.OL_AssetCount(typeIds, treeType);
                            break;
                    }

                }
                return count;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<AssetVM> OL_CreateAsset(AssetVM asset)
        {
            try
            {
                // The id returned by the queue becomes the asset's AssetID, so the local record
                // and the queued post share that id.
                asset.AssetID = await queueRepository.SaveToQueue(null, "AssetInventory", "Post", "/api/mobile/AssetInventory", ProcessType.ADD, null, null, JsonConvert.SerializeObject(asset));
                asset.IsActive = true;
                // The domain comes from stored preferences and is 0 when none is stored.
                int currentDomain = Preferences.Get("DomainID", 0);
                asset.DomainID = currentDomain;
                if (asset.Comments == null)
                {
                    asset.Comments = new List<CommentsVM>();
                }
                asset.AssetClassData = setAssetClassData(asset);
                await assetRepository.CreateAsync(asset);
                return asset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues an update and applies it to the local copy; the asset must already exist locally,
        /// since its stored comments are copied over the incoming ones.
        /// </summary>
        private async Task<AssetVM> OL_UpdateAsset(AssetVM asset)
        {
            try
            {
                int currentDomain = Preferences.Get("DomainID", 0);
                var existingassetInventory = await this.OL_GetAsset(asset.AssetID);
                asset.Comments = existingassetInventory.Comments;
                asset.DomainID = currentDomain;
                // Class data is rebuilt from the edited zones before the asset is serialized, so
                // the queued JSON and the local copy both carry it.
                asset.AssetClassData = setAssetClassData(asset);
                await queueRepository.SaveToQueue(asset.AssetID, "AssetInventory", "Put", "/api/mobile/AssetInventory", ProcessType.UPDATE, null, null, JsonConvert.SerializeObject(asset));
                await assetRepository.UpdateAsync(asset);

                return asset;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Flattens the fields of all zones into class data rows holding only AttributeID and the
        /// first value, dropping blank values; with no zones the asset's existing AssetClassData is
        /// returned, which must not be null.
        /// </summary>
        private List<AssetClassDataVM> setAssetClassData(AssetVM asset)
        {
            if (asset.AttributeZones != null)
            {
                asset.AssetClassData = asset.AttributeZones.SelectMany(a => a.CustomFields).Select(r => new AssetClassDataVM
                {
                    AttributeID = r.FieldID,
                    DataValue = r.CustomFieldData.Any() ? r.CustomFieldData.First().FieldValue : string.Empty
                }).Where(e => !string.IsNullOrWhiteSpace(e.DataValue)).ToList();
            }
            return asset.AssetClassData.ToList();
        }

        public async Task<AssetMasterVM> FetchOfflineAssetList()
        {
            try
            {
                // Wraps the locally stored offline asset list with its count.
                var assets = await assetRepository.FetchOfflineAssetList();
                return new AssetMasterVM
                {
                    Count = assets.Count(),
                    Assets = assets.ToList()
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks a new meter reading offline; the checks run in order and the first one that
        /// decides returns the result.
        /// </summary>
        private async Task<MAssetReadingValidVM> OL_ValidateReading(AssetReadingVM assetReadingVM)
        {
            try
            {
                MAssetReadingValidVM mAssetValidVM = new MAssetReadingValidVM
                {
                    InvalidReadingDateMsg = string.Empty,
                    InvalidReadingMsg = string.Empty
                };
                var asset = await assetRepository.GetAsync(t => t.AssetID == assetReadingVM.AssetID);
                // An asset that is not stored locally marks both the date and the reading invalid.
                if (asset == null)
                {
                    mAssetValidVM.IsReadingDateValid = false;
                    mAssetValidVM.IsReadingValid = false;
                    return mAssetValidVM;
                }
                // Reset holds meter types separated by semicolons; with Reset "Hours;Miles" a
                // "Miles" reading is accepted without comparison.
                if (asset.Reset != null && asset.Reset.Split(';').Contains(assetReadingVM.MeterType))
                {
                    mAssetValidVM.IsReadingDateValid = true;
                    mAssetValidVM.IsReadingValid = true;
                    return mAssetValidVM;
                }
                // An active meter type with IsHigher set accepts the reading without further
                // checks.
                var meterType = (await lookupRepository.GetMeterTypes(e => e.IsActive == true && e.MeterType == assetReadingVM.MeterType)).FirstOrDefault();
                if (meterType != null)
                {
                    if (meterType.IsHigher == true)
                    {
                        mAssetValidVM.IsReadingDateValid = true;
                        mAssetValidVM.IsReadingValid = true;
                        return mAssetValidVM;
                    }
                }
                // Beyond this point the comparison needs a work order: no WOID, a work order
                // missing locally, or the asset not on it all mark the reading invalid.
                if (!assetReadingVM.WOID.HasValue)
                {
                    mAssetValidVM.IsReadingDateValid = false;
                    mAssetValidVM.IsReadingValid = false;
                    return mAssetValidVM;
                }
                var wo = await workOrderRepository.GetAsync(assetReadingVM.WOID.Value);
                if (wo == null)
                {
                    mAssetValidVM.IsReadingDateValid = false;
                    mAssetValidVM.IsReadingValid = false;
                    return mAssetValidVM;
                }
                var woAssets = wo.WorkOrderAssets.FirstOrDefault(t => t.AssetID == assetReadingVM.AssetID);
                if (woAssets == null)
                {
                    mAssetValidVM.IsReadingDateValid = false;
                    mAssetValidVM.IsReadingValid = false;
                    return mAssetValidVM;
                }
                if (woAssets.LastReading != null)
                {
                    // Of the stored readings of this meter type the one with the highest Reading
                    // value is used; the date may equal its date but the reading must be strictly
                    // greater.
                    var lastReading = woAssets.LastReading.OrderByDescending(p => p.Reading).ToList().FirstOrDefault(e => e.MeterType == assetReadingVM.MeterType);
                    if (lastReading != null)
                    {
                        mAssetValidVM.IsReadingDateValid = assetReadingVM.ReadingDate >= lastReading.ReadingDate;
                        mAssetValidVM.IsReadingValid = assetReadingVM.Reading > lastReading.Reading;
                        mAssetValidVM.InvalidReadingDateMsg = mAssetValidVM.IsReadingDateValid ? "" : "Reading date cannot be less than the previous reading date and greater than next reading date.";
                        mAssetValidVM.InvalidReadingMsg = mAssetValidVM.IsReadingValid ? "" : "Current reading cannot be less than the previous reading.";
                        return mAssetValidVM;
                    }
                }
                // With no earlier reading of this meter type to compare against, the reading is
                // accepted.
                mAssetValidVM.IsReadingDateValid = true;
                mAssetValidVM.IsReadingValid = true;
                return mAssetValidVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the reading, taking the queue id as its AssetReadingID, and when it belongs to a
        /// locally stored work order that lists the asset, appends it to that asset's LastReading
        /// so later offline checks compare against it.
        /// </summary>
        public async Task OL_CreateMeterReading(AssetReadingVM assetReadingVM)
        {
            try
            {
                assetReadingVM.AssetReadingID = await queueRepository.SaveToQueue(assetReadingVM.AssetID, "AssetInventory", "Post", "/api/mobile/AssetInventory/Reading", ProcessType.METERREADING_ADD, null, null, JsonConvert.SerializeObject(assetReadingVM));
                if (assetReadingVM.WOID.HasValue)
                {
                    var wo = await workOrderRepository.GetAsync(assetReadingVM.WOID.Value);
                    if (wo != null)
                    {
                        if (wo.WorkOrderAssets != null && wo.WorkOrderAssets.FirstOrDefault(t => t.AssetID == assetReadingVM.AssetID) != null)
                        {
                            if (wo.WorkOrderAssets.FirstOrDefault(t => t.AssetID == assetReadingVM.AssetID).LastReading != null)
                            {
                                wo.WorkOrderAssets.FirstOrDefault(t => t.AssetID == assetReadingVM.AssetID).LastReading.Add(assetReadingVM);
                            }
                            else
                            {
                                wo.WorkOrderAssets.FirstOrDefault(t => t.AssetID == assetReadingVM.AssetID).LastReading = new List<AssetReadingVM> { assetReadingVM };
                            }
                            await workOrderRepository.UpdateAsync(wo);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<AssetReplaceVM> ReplaceAsset(int assetId, int WOID)
        {
            try
            {
                // Asks the server to process replacing the asset under the given work order; there
                // is no offline branch.
                string apiEndpoint = "/api/mobile/AssetInventory/" + assetId.ToString() + "/ProcessReplaceAsset/" + WOID.ToString();
                return await this.apiService.GetAsync<AssetReplaceVM>(apiEndpoint);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

}
