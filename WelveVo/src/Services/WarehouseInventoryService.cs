/*
 * Wraps the mobile warehouse inventory endpoints behind one shared instance. Most methods
 * serialize their argument with Json.NET, call ApiService on a path built from their parameters,
 * and return the typed reply. A few methods branch on Config.IS_OFFLINE and read from
 * WarehouseRepository's local tables instead. OL_LoadParts fills those tables from the server
 * after running Init, and LoadParts saves a server part list into the same repository. Paged list
 * calls pass their results through BuildSelectedFilters, which copies the request's custom, tree
 * and search filters into the result's AppliedFilter map so the caller can show what is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using WelveVo.Helpers.Filters;
using WelveVo.Models;
using WelveVo.Models.Agreement;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Repository;
using Newtonsoft.Json;

namespace WelveVo.Services
{
    /// <summary>
    /// Exposed as a lazily created shared instance through Instance. The constructor is public as
    /// well, and every instance works through the ApiService and WarehouseRepository instances it
    /// reads when it is constructed.
    /// </summary>
    public class WarehouseInventoryService
    {
        #region Singleton

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        static WarehouseInventoryService _Instance;

        public static WarehouseInventoryService Instance
        {
            get
            {
                // The first read creates the instance, and every later read returns that same
                // object.
                if (_Instance == null)
                {
                    _Instance = new WarehouseInventoryService();
                }
                return _Instance;
            }
        }
        #endregion
        #region Repository
        /// <summary>
        /// Local store that the offline branches read from and that LoadParts and OL_LoadParts
        /// write to.
        /// </summary>
        WarehouseRepository warehouseRepository;
        #endregion

        ApiService apiService;

        public WarehouseInventoryService()
        {
            apiService = ApiService.Instance;
            warehouseRepository = WarehouseRepository.Instance;
        }
		/// <summary>
		/// Runs the repository's InitTables. OL_LoadParts awaits this before it saves; LoadParts
		/// does not call it.
		/// </summary>
		public async Task Init()
		{
			await warehouseRepository.InitTables();
		}
        public async Task LoadParts()
        {
            try
            {
                // Downloads the whole part list in one request and passes it to the repository in
                // a single SaveAsync call.
                List<PartVM> parts = await apiService.GetAsync<List<PartVM>>(@"/api/mobile/WarehouseInventory");
                await warehouseRepository.SaveAsync(parts);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Always queries the server, even offline. The sort member and direction become path
        /// segments, and the full request is sent as the JSON body.
        /// </summary>
        public async Task<DataSourceResult> FetchParts(DataSourceRequest request)
        {
            try
            {
                var selectedFilters = new DataSourceResult();
                var sortDirection = string.Empty;
                // The result is "desc" only when a sort is present and marked Descending. A null
                // Sort or an ascending one gives "asc".
                sortDirection = request.Sort != null && request.Sort.SortDirection == Helpers.Paging.ListSortDirection.Descending ? "desc" : "asc";

                // With no sort, the route falls back to the PartName member, for example
                // .../Part/PartName/asc.
                var sortby = request.Sort != null ? request.Sort.Member : "PartName";
                var data = JsonConvert.SerializeObject(request);
                var res = await apiService.PostAsync<DataSourceResult>(@"/api/mobile/WarehouseInventory/Part/" + sortby + "/" + sortDirection, data);
                // Data arrives as loosely typed JSON. Serializing it and deserializing it again as
                // PartListVM turns it into typed items before it is stored back as a List.
                var array = JsonConvert.DeserializeObject<IEnumerable<PartListVM>>(JsonConvert.SerializeObject(res.Data));
                res.Data = array.ToList();
                return BuildSelectedFilters(request, res);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of part details. Offline, it reads from the repository. Online, it
        /// posts to the server with sorting, entity and asset filters in the URL. In both cases the
        /// applied filters, including searchFilter, are added to the result.
        /// </summary>
        public async Task<DataSourceResult> FetchPagedPartDetails(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = null, int entityId = 0, string entityName = null, int[] assetIds = null)
        {
            try
            {
                // This is serialized before the offline branch overwrites Sort, so data keeps the
                // caller's original sort. Only the online branch sends it.
                var data = JsonConvert.SerializeObject(request);
                DataSourceResult res;
                if (Config.IS_OFFLINE)
                {
                    // The repository query reads its ordering from request.Sort, so sortBy and
                    // sortDir are copied in here. Any sortDir other than "asc", including null,
                    // becomes Descending.
                    request.Sort = new Helpers.Paging.SortDescriptor { Member = sortBy, SortDirection = sortDir == "asc" ? Helpers.Paging.ListSortDirection.Ascending : Helpers.Paging.ListSortDirection.Descending };
                    res = await OL_FetchPartDetails(request);
                    res = BuildSelectedFilters(request, res, searchFilter);
                }
                else
                {
                    string joinedAssets = String.Empty;
                    // Asset IDs are joined with commas, so {3, 7} gives "3,7". A null or empty
                    // array sends an empty assetIds parameter.
                    if (assetIds != null && assetIds.Any())
                        joinedAssets = String.Join(",", assetIds);
                    // String concatenation turns a null entityName into nothing, so the query then
                    // ends with "entityName=&assetIds=...".
                    res = await apiService.PostAsync<DataSourceResult>(@"/api/mobile/WarehouseInventory/PartsDetail/" + sortBy + "/" + sortDir + "?entityId=" + entityId + "&entityName=" + entityName + "&assetIds=" + joinedAssets, data);
                    // The PartDetailVM conversion happens before BuildSelectedFilters, but Data is
                    // only assigned after it. BuildSelectedFilters only touches AppliedFilter, so
                    // this order leaves Data unaffected.
                    var array = JsonConvert.DeserializeObject<IEnumerable<PartDetailVM>>(JsonConvert.SerializeObject(res.Data));
                    res = BuildSelectedFilters(request, res, searchFilter);
                    res.Data = array.ToList();
                }

                return res;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches a part and, by default, its full-size image in a second request. The image
        /// request is skipped when loadImage is false or ImageId is 0.
        /// </summary>
        public async Task<PartVM> GetPart(int partID, bool loadImage = true)
        {
            try
            {
                PartVM part = await apiService.GetAsync<PartVM>(@"/api/mobile/WarehouseInventory/Part/" + partID);
                if (loadImage && part.ImageId != 0)
                    part.Image = await LoadFullImageAsync(part.PartID, part.ImageId);
                return part;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the part as JSON and returns the server's copy of the created part.
        /// </summary>
        public async Task<PartVM> CreatePart(PartVM part)
        {
            try
            {
                var data = JsonConvert.SerializeObject(part);
                return await apiService.PostAsync<PartVM>(@"/api/mobile/WarehouseInventory/Part/Create", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The image is looked up using the IDs on the part the server returns, not the one passed
        /// in. This means an image the server links during the update is also picked up.
        /// </summary>
        public async Task<PartVM> UpdatePart(PartVM part, bool loadImage = true)
        {
            try
            {
                var data = JsonConvert.SerializeObject(part);
                PartVM updatedPart = await apiService.PutAsync<PartVM>(@"/api/mobile/WarehouseInventory/Part/Update", data);
                if (loadImage && updatedPart.ImageId != 0)
                    updatedPart.Image = await LoadFullImageAsync(updatedPart.PartID, updatedPart.ImageId);
                return updatedPart;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task DeletePart(int partID)
        {
            try
            {
                // The reply body is typed as string and then discarded. Only a failure, which
                // surfaces as an exception, reaches the caller.
                await apiService.DeleteAsync<string>(@"/api/mobile/WarehouseInventory/Part/Delete/" + partID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the server whether the part may be deleted; no local check is made.
        /// </summary>
        public async Task<bool> CanDeletePart(int partID)
        {
            return await apiService.GetAsync<bool>(@"/api/mobile/WarehouseInventory/Part/CanDelete/" + partID);
        }

        /// <summary>
        /// Check ScanCode exists 
        /// </summary>
        /// <param name="scanCodeNumber"></param>
        /// <param name="partId"></param>
        /// <returns></returns>
        public async Task<bool> CheckIfScanCodeExists(string scanCodeNumber, int partId)
        {
            try
            {
                // The scan code and part ID are placed directly into the path as two segments.
                return await apiService.GetAsync<bool>(@"/api/mobile/WarehouseInventory/ScanCodeExists/" + scanCodeNumber + "/" + partId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<PartDetailVM> CreatePartsDetail(int partID, PartDetailVM partsDetailVM)
        {
            try
            {
                var data = JsonConvert.SerializeObject(partsDetailVM);
                // The part ID goes into the route, and the detail record is sent as the JSON body.
                return await apiService.PostAsync<PartDetailVM>(@"/api/mobile/WarehouseInventory/" + partID + "/PartsDetail", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the full-size image bytes. A new Random value in rnd gives each call a different
        /// URL, for example ...?isThumbnail=false&amp;rnd=184467. As a result, a response cached
        /// under an earlier URL is not reused.
        /// </summary>
        public async Task<byte[]> LoadFullImageAsync(int partID, int imageID)
        {
            try
            {
                var url = "/Documents/Image/" + partID + "/" + imageID + "?isThumbnail=false&rnd=" + new Random().Next();
                return await apiService.GetByteAsync<byte[]>(url);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same server call as GetPart, but it always loads the image when ImageId is not 0, and it
        /// loads the thumbnail rather than the full image.
        /// </summary>
        public async Task<PartVM> ReLoadPart(int partId)
        {
            try
            {
                PartVM part = await apiService.GetAsync<PartVM>(@"/api/mobile/WarehouseInventory/Part/" + partId);
                if (part.ImageId != 0)
                    part.Image = await LoadImageAsync(part.PartID, part.ImageId);
                return part;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Thumbnail version of LoadFullImageAsync. It uses the same path and the same random rnd
        /// suffix, with isThumbnail=true.
        /// </summary>
        public async Task<byte[]> LoadImageAsync(int partID, int imageID)
        {
            try
            {
                var url = "/Documents/Image/" + partID + "/" + imageID + "?isThumbnail=true&rnd=" + new Random().Next();

                return await apiService.GetByteAsync<byte[]>(url);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                // Asks the server for the next automatic part number format; nothing is reserved
                // locally.
                return await apiService.GetAsync<AutoNumberFormatVM>(@"/api/mobile/WarehouseInventory/NextNumber");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one level of the part class tree. Offline, the repository uses both level and
        /// parentClassId. Online, only the parent ID is sent, and the items come back sorted by
        /// their text.
        /// </summary>
        public async Task<List<TreeVM>> GetPIClasses(int level, int? parentClassId = null)
        {
            try
            {
                var list = new List<TreeVM>();
                if (Config.IS_OFFLINE)
                {
                    list = await warehouseRepository.GetPIClasses(level, parentClassId);
                }
                else
                {
                    // A null parent means the top level and is sent as 0, for example
                    // .../PIClass/0.
                    var classId = parentClassId == null ? 0 : parentClassId.Value;
                    list = (await apiService.GetAsync<TreeVM>(@"/api/mobile/LookUps/Phone/TreeView/PIClass/" + classId)).items;
                    list = list.OrderBy(t => t.text).ToList();
                }
                return list;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns warehouses or locations for the category tree. Offline, level 0 reads warehouses
        /// and deeper levels read locations under warehouseId and parentCategoryId. Online, the
        /// choice depends on parentCategoryId rather than level.
        /// </summary>
        public async Task<List<TreeVM>> GetPICategories(int level, int warehouseId = 0, int parentCategoryId = 0)
        {
            try
            {
                var list = new List<TreeVM>();
                if (Config.IS_OFFLINE)
                {
                    if (level == 0)
                    {
                        list = await warehouseRepository.GetPIWarehouses();
                    }
                    else
                    {
                        list = await warehouseRepository.GetPILocations(level, warehouseId, parentCategoryId);
                    }
                }
                else
                {
                    // A positive parentCategoryId asks for PILocation children; otherwise
                    // PIWarehouse. For example, warehouseId 5 with parentCategoryId 0 sends
                    // ParamType "PIWarehouse".
                    var data = JsonConvert.SerializeObject(new TreeRequestVM { ParamType = parentCategoryId > 0 ? "PILocation" : "PIWarehouse", ParentID = parentCategoryId, WarehouseID = warehouseId });
                    list = (await apiService.PostAsync<TreeVM>(@"/api/mobile/LookUps/phone/TreeView", data)).items;
                    foreach (var item in list)
                    {
                        // The caller's level is stamped on each returned item, which gives online
                        // items the Level value that the offline branch also passes to the
                        // repository.
                        item.Level = level;
                    }
                    list = list.OrderBy(t => t.text).ToList();
                }
                return list;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<CollectPartDTO>> GetReceivedSerialNumbers(int partID, int warehouseID, int locationID)
        {
            try
            {
                // Warehouse and location IDs become path segments after the part ID, in that
                // order.
                return await apiService.GetAsync<List<CollectPartDTO>>(@"/api/mobile/WarehouseInventory/ReceivedSerialNumbers/" + partID + "/" + warehouseID + "/" + locationID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<CollectPartDTO>> GetCollectPartDetailsEntity(int partID)
        {
            try
            {
                return await apiService.GetAsync<List<CollectPartDTO>>(@"/api/mobile/WarehouseInventory/CollectPartDetails/" + partID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the server to generate count part numbers for the part; the list is returned
        /// exactly as received.
        /// </summary>
        public async Task<List<string>> GenerateWarehousePartNumbers(int partId, int count)
        {
            try
            {
                return await apiService.GetAsync<List<string>>(@"/api/mobile/WarehouseInventory/WarehousePartNumbers/" + partId + "/" + count);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<CollectPartDTO>> GetCollectPartDetailsForReturn(int partsDetailID, int woID)
        {
            try
            {
                // Return lookups are keyed by both the parts-detail record and the work order.
                return await apiService.GetAsync<List<CollectPartDTO>>(@"/api/mobile/WarehouseInventory/Return/CollectPartDetails/" + partsDetailID + "/" + woID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<PartDetailVM> UpdateInStock(int partDetailsID, UpdateInventoryVM updateInventoryObj)
        {
            try
            {
                var data = JsonConvert.SerializeObject(updateInventoryObj);
                // Sends the stock change as JSON in a PUT and returns the updated detail record.
                return await apiService.PutAsync<PartDetailVM>(@"/api/mobile/WarehouseInventory/Part/UpdateStock/" + partDetailsID, data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<PartDetailVM>> TransferPart(int partID, PartTransferVM partTransferVM)
        {
            try
            {
                var data = JsonConvert.SerializeObject(partTransferVM);
                // The reply is a list, since a transfer can change several detail records of the
                // part.
                return await apiService.PutAsync<List<PartDetailVM>>(@"/api/mobile/WarehouseInventory/Part/TransferPart/" + partID, data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<PartVM> GetPartsByScanCodeNumber(string scanCodeNumber)
        {
            try
            {
                // The scan code is URL-encoded so that characters such as spaces, '&' or '#' stay
                // inside the query value.
                return await apiService.GetAsync<PartVM>(String.Format(@"/api/mobile/WarehouseInventory/Part/SearchByScanCodeNumber?scanCodeNumber={0}", System.Net.WebUtility.UrlEncode(scanCodeNumber)));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<PartDetailVM>> GetPartsDetailByScanCodeNumber(string scanCodeNumber)
        {
            try
            {
                return await apiService.GetAsync<List<PartDetailVM>>(String.Format(@"/api/mobile/WarehouseInventory/PartsDetail/SearchByScanCodeNumber?scanCodeNumber={0}", System.Net.WebUtility.UrlEncode(scanCodeNumber)));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Collects every filter on the request into result.AppliedFilter, grouped by filter type.
        /// Custom filters come first, then tree filters, then the search text. The same result
        /// object is returned.
        /// </summary>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, DataSourceResult result, string searchFilter = null, string filterType = null)
        {
            if (request.CustomFilters.Any())
            {
                // Custom filters are nested in groups, and SelectMany flattens them so each inner
                // filter is handled once.
                foreach (var filter in request.CustomFilters.SelectMany(s => s.CustomFilters))
                {
                    if ((!string.IsNullOrWhiteSpace(filter.FilterName)) && (!string.IsNullOrWhiteSpace(filter.FilterType)))
                    {
                        AddAppliedFilter(filter.FilterType, filter.Value, filter.FilterName, result);
                    }
                    else
                    {
                        // A filter missing a name or type is keyed by its first Property, with its
                        // Value used as both ID and label. Those are then written back onto the
                        // filter, so a later call with the same request takes the first branch.
                        AddAppliedFilter(filter.Property.First(), filter.Value, filter.Value, result);
                        filter.FilterName = filter.Value;
                        filter.FilterType = filter.Property.First();
                    }
                }
            }



            // Tree filters are stored under the filterType argument. If it is null or empty,
            // AddAppliedFilter drops them. Entries without a Name are skipped.
            if (request.TreeFilters.Any())
            {
                foreach (var selectedFilter in request.TreeFilters)
                {
                    if (!String.IsNullOrEmpty(selectedFilter.Name))
                    {
                        AddAppliedFilter(filterType, selectedFilter.id.ToString(), selectedFilter.Name, result);
                    }
                }
            }

            // The search text is stored under the fixed key "Search", with the text as both ID and
            // label.
            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }

            return result;
        }

        /// <summary>
        /// Maintains a two-level map: filter type, then filter ID, then display name. An empty key
        /// is ignored. For a repeated ID, the first name is kept, so adding ("Status", "2", "Open")
        /// and then ("Status", "2", "Closed") leaves "Open".
        /// </summary>
        public void AddAppliedFilter(string key, string filterId, string filterName, DataSourceResult result)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (result.AppliedFilter.ContainsKey(key))
                {
                    var list = result.AppliedFilter[key];
                    if (!list.Keys.Contains(filterId.ToString()))
                    {
                        list.Add(filterId.ToString(), filterName);
                    }
                }
                else
                {
                    var list = new Dictionary<string, string>();
                    list.Add(filterId.ToString(), filterName);
                    result.AppliedFilter.Add(key, list);
                }
            }
        }

        public async Task<List<NSPartVM>> GetNonStockParts(List<int> nsPartIDs)
        {
            try
            {
                var data = JsonConvert.SerializeObject(nsPartIDs);
                // The non-stock part IDs are sent as a JSON array, for example [4,9], and the
                // details come back as a list.
                return await apiService.PostAsync<List<NSPartVM>>(@"/api/mobile/WarehouseInventory/NSPartDetailList", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<AutoNumberFormatVM> GetNSNextNumber()
        {
            try
            {
                // Next-number request for non-stock parts, on a different route from
                // GetNextNumber.
                return await apiService.GetAsync<AutoNumberFormatVM>(@"/api/mobile/WarehouseInventory/NSPart/NextNumber");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<NSPartCreateVM> CreateNSPart(NSPartCreateVM part)
        {
            try
            {
                var data = JsonConvert.SerializeObject(part);
                return await apiService.PostAsync<NSPartCreateVM>(@"/api/mobile/WarehouseInventory/NSPart/Create", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<NSPartCreateVM> UpdateNSPart(NSPartCreateVM part)
        {
            try
            {
                var data = JsonConvert.SerializeObject(part);
                // Sends the non-stock part as JSON in a PUT and returns the server's updated copy.
                return await apiService.PutAsync<NSPartCreateVM>(@"/api/mobile/WarehouseInventory/NSPart/Update", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<PartRequisitionVM> GetPartRequisition(int prID)
        {
            try
            {
                // The requisition ID goes straight into the route.
                return await apiService.GetAsync<PartRequisitionVM>(@"/api/mobile/WarehouseInventory/PurchaseRequisition/" + prID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<PartRequisitionVM> ApprovePartRequisition(int prID)
        {
            try
            {
                // The approval is made with a GET on the requisition's ApprovePR route, and the
                // updated requisition is returned.
                return await apiService.GetAsync<PartRequisitionVM>(@"/api/mobile/WarehouseInventory/PurchaseRequisition/" + prID + "/ApprovePR");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<PartRequisitionVM> RejectPartRequisition(PRStatusComment commentVM)
        {
            try
            {
                var data = JsonConvert.SerializeObject(commentVM);
                // The rejection, together with its comment, is sent as JSON in a PUT.
                return await apiService.PutAsync<PartRequisitionVM>(@"/api/mobile/WarehouseInventory/PurchaseRequisition/RejectPR", data);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<AGItemRequisitionVM> GetARBasicInfo(int workOrderId)
        {
            try
            {
                // Loads the requisition basics for a work order, using that work order's ID in the
                // route.
                return await apiService.GetAsync<AGItemRequisitionVM>($@"/api/mobile/WarehouseInventory/PurchaseRequisition/AGIR/AGIRDetailWO/{workOrderId}");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> CreateRequisition(AGItemRequisitionVM requisitionVM)
        {
            try
            {
                var data = JsonConvert.SerializeObject(requisitionVM);
                // The server's answer to the creation is returned as a bool.
                return await apiService.PostAsync<bool>(@"/api/mobile/WarehouseInventory/PurchaseRequisition/AGIR", data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the asset IDs and keeps only active parts. A null entityName leaves the path
        /// ending in "/".
        /// </summary>
        public async Task<List<PartDetailVM>> GetAssetParts(int[] assetIDs, int entityId = 0, string entityName = null)
        {
            try
            {
                var data = JsonConvert.SerializeObject(assetIDs);
                var parts = await apiService.PostAsync<List<PartDetailVM>>(@"/api/mobile/WarehouseInventory/AssetParts/" + entityId.ToString() + "/" + entityName, data);
                // Parts whose IsActive is null or false are excluded. For example, states of true,
                // null and false keep only the first part.
                return parts.Where(p => p.IsActive.HasValue && p.IsActive.Value)?.ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
        }



		/******** Offline Functions *********/

		public async Task OL_LoadParts()
		{
			try
			{
				// The table initialization finishes before the offline list is downloaded and
				// saved.
				await Init();
				// This uses the server's offline list route and OL_PartListVM, not the full PartVM
				// list that LoadParts downloads.
				List<OL_PartListVM> parts = await apiService.GetAsync<List<OL_PartListVM>>(@"/api/mobile/WarehouseInventory/OfflinePartList");
				await warehouseRepository.OL_SaveAllAsync(parts);
			}
			catch (Exception ex)
			{
				throw;
			}
		}
        /// <summary>
        /// Reads a page from the local tables. Ordering comes from request.Sort, which
        /// FetchPagedPartDetails fills in before calling this.
        /// </summary>
        public async Task<DataSourceResult> OL_FetchPartDetails(DataSourceRequest request)
		{
			try
			{
                return await warehouseRepository.FetchAsync(request);
			}
			catch (Exception ex)
			{
                throw;
			}
		}
    }
}
