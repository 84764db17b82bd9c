/*
 * Keeps inspections and their custom-field metadata in a local SQLite database through one lazily
 * created repository whose connection comes from QuarevikDB. Reads turn each InspectionDTO row's
 * Inspection column back into view models, and writes map view models forward through
 * InspectionMapper. Most inspection lookups, updates and deletes are limited to the domain held in
 * the DomainID preference, so changing that preference changes which rows are visible. Zone,
 * custom field and option tables are filled by separate bulk saves and read back together to build
 * grouped attribute zones for one inspection type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WelveVo.Data;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public class InspectionRepository
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance creates the
        /// repository.
        /// </summary>
        private static InspectionRepository _Instance = null;
        public QuarevikDB quarevikDB;
        public SQLite.SQLiteAsyncConnection sqlDatabase;

        /// <summary>
        /// The first read constructs the repository and later reads return that same object; the
        /// public constructor can still create further instances that share QuarevikDB's
        /// connection.
        /// </summary>
        public static InspectionRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new InspectionRepository();
                }
                return _Instance;
            }
        }

        public InspectionRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();
        }

        /// <summary>
        /// Dropping before creating removes every stored inspection in every domain, leaving an
        /// empty table with the current InspectionDTO schema.
        /// </summary>
        public async Task InitTables()
        {
            await sqlDatabase.DropTableAsync<InspectionDTO>();
            await sqlDatabase.CreateTableAsync<InspectionDTO>();
        }

        /// <summary>
        /// Each of the three metadata tables is dropped and recreated in turn, so all zones, custom
        /// fields and options are removed.
        /// </summary>
        public async Task InitCustomFields()
        {
            await sqlDatabase.DropTableAsync<InspectionZoneDTO>();
            await sqlDatabase.CreateTableAsync<InspectionZoneDTO>();
            await sqlDatabase.DropTableAsync<InspectionCustomFieldDTO>();
            await sqlDatabase.CreateTableAsync<InspectionCustomFieldDTO>();
            await sqlDatabase.DropTableAsync<InsCustomFieldOptionDTO>();
            await sqlDatabase.CreateTableAsync<InsCustomFieldOptionDTO>();
        }
        /// <summary>
        /// Saves inpection list to the InspectionDTO entity
        /// </summary>
        /// <param name="inspections"></param>
        /// <returns></returns>
        public async Task<List<InspectionDTO>> SaveAsync(List<InspectionVM> inspections)
        {
            sqlDatabase.Table<InspectionDTO>();
            // Each view model becomes one DTO, and the same list that was inserted is returned so
            // callers get the entities as written.
            var inspectionEntities = inspections.Select(w => InspectionMapper.Map_InspectionVM_InspectionDTO(w)).ToList();
            var inspectionResult = inspectionEntities.ToList();

            // With runInTransaction the whole batch is written in one SQLite transaction, so a
            // failing row leaves none of the list saved.
            await sqlDatabase.InsertAllAsync(inspectionResult, runInTransaction: true);

            return inspectionResult;
        }
        /// <summary>
        /// Fetches inspections with pagination, searching and filtering 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="searchFilter"></param>
        /// <returns></returns>
        public async Task<DataSourceResult> FetchAsync(DataSourceRequest request, string searchFilter = "")
        {
            // Every result starts limited to the current domain before search or filters are
            // added.
            var query = sqlDatabase.Table<InspectionDTO>()
                .Where(GetDomainPredicate());

            var defaultFilters = new List<EntityFilterItem>();

            // A non-empty term matches if it appears in the inspection number, asset name or asset
            // number, e.g. "12" matches number "INS-120" or an asset named "Pump 12".
            if (searchFilter != "")
            {
                query = query.Where(a => a.InspectionNumber.Contains(searchFilter) || a.AssetName.Contains(searchFilter) || a.AssetNumber.Contains(searchFilter));
            }

            // With no filters from the caller, an "or" group of InspectionStatus New or Open is
            // added to the request itself, so the default list shows only new and open
            // inspections.
            if (!request.CustomFilters.Any())
            {
                defaultFilters.Add(new EntityFilterItem() { Property = new[] { "InspectionStatus" }, Value = "New", Operator = OperatorComparer.Equals });
                defaultFilters.Add(new EntityFilterItem() { Property = new[] { "InspectionStatus" }, Value = "Open", Operator = OperatorComparer.Equals });
                #pragma warning disable CS0618 // Type or member is obsolete
                request.CustomFilters.Add(new EntityFilter() { Logic = "or", CustomFilters = defaultFilters });
            }

            // A search filter from the caller is replaced by an "or" group that looks for its
            // first item's value in three columns, e.g. "pump" matches InspectionNumber,
            // AssetNumber or AssetName containing "pump"; it is re-added at the end of the list.
            var search = request.CustomFilters.FirstOrDefault(s => s.IsSearchFilter);
            if (search != null)
            {
                request.CustomFilters.Remove(search);
                request.CustomFilters.Add(new EntityFilter()
                {
                    IsSearchFilter = true,
                    Logic = "or",
                    CustomFilters = new List<EntityFilterItem>() {
                          new EntityFilterItem() { Property = new[] { "InspectionNumber" }, Operator = OperatorComparer.Contains, Value = search.CustomFilters[0].Value ,FilterType="Search",FilterName=search.CustomFilters[0].Value},
                          new EntityFilterItem() { Property = new[] { "AssetNumber" }, Operator = OperatorComparer.Contains, Value =search.CustomFilters[0].Value,FilterType="Search",FilterName=search.CustomFilters[0].Value},
                          new EntityFilterItem() { Property = new[] { "AssetName" }, Operator = OperatorComparer.Contains, Value =search.CustomFilters[0].Value,FilterType="Search",FilterName=search.CustomFilters[0].Value}
                    }
                });
            }

            var inspectionDTOQuery = query
                .ApplyFilters(request, null);
            // The count is taken before paging, so Total is the number of all matches while Data
            // holds only the requested page.
            var inspectionCount = await inspectionDTOQuery.CountAsync();

            var inspectionResult = await inspectionDTOQuery
                .AddPaging(request)
                .ToListAsync();

            var inspectionList = new List<InspectionListVM>();
            // Each row's serialized Inspection text becomes a list view model, and InspectionID is
            // then taken from the row column, overriding any value in the serialized text.
            foreach (var inspectionEntity in inspectionResult)
            {
                //Map back to viewmodel list
                InspectionListVM inspectionViewmodel = SerializationHelper.Deserialize<InspectionListVM>(inspectionEntity.Inspection);
                inspectionViewmodel.InspectionID = inspectionEntity.InspectionID;
                inspectionList.Add(inspectionViewmodel);
            }
            // Defaults are only added when the list was empty, so resetting it here returns the
            // request to an empty filter list and the defaults are not carried into the next call.
            if (defaultFilters.Any())
            {
                request.CustomFilters = new List<EntityFilter>();
            }
            return new DataSourceResult() { Total = inspectionCount, Data = inspectionList };
        }

        /// <summary>
        /// Fetches an inspection by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<InspectionVM> GetAsync(int id)
        {
            // Unlike the other lookups this is not limited to the current domain; the first row
            // with the ID in any domain is returned, or null when none exists.
            var result = await sqlDatabase.Table<InspectionDTO>()
                .Where(a => a.InspectionID == id)
                .FirstOrDefaultAsync();

            if (result != null)
            {
                return SerializationHelper.Deserialize<InspectionVM>(result.Inspection);
            }
            else return null;
        }
        /// <summary>
        /// Save a new Inspection
        /// </summary>
        /// <param name="inspection"></param>
        /// <returns></returns>
        public async Task CreateAsync(InspectionVM inspection)
        {
            var inspectionEntity = InspectionMapper.Map_InspectionVM_InspectionDTO(inspection);
            // A row with the same primary key is replaced; otherwise the entity is inserted.
            await sqlDatabase.InsertOrReplaceAsync(inspectionEntity);
        }
        /// <summary>
        /// Update a Inspection
        /// </summary>
        /// <param name="inspectionVM"></param>
        /// <returns></returns>
        public async Task UpdateAsync(InspectionVM inspectionVM)
        {
            InspectionDTO inspectionEntity = InspectionMapper.Map_InspectionVM_InspectionDTO(inspectionVM);
            // The inspection must already exist in the current domain; otherwise storedInspection
            // is null and reading its ID throws.
            var storedInspection = await sqlDatabase.Table<InspectionDTO>()
                .Where(GetDomainPredicate())
                .Where(a => a.InspectionID == inspectionEntity.InspectionID)
                .FirstOrDefaultAsync();

            // Copying the stored ID onto the freshly mapped entity makes UpdateAsync overwrite
            // that existing row.
            inspectionEntity.ID = storedInspection.ID; //preserve the table ID

            await sqlDatabase.UpdateAsync(inspectionEntity);
        }

        /// <summary>
        /// Delete an Inspection by ID
        /// </summary>
        /// <param name="inspectionID"></param>
        /// <returns></returns>
        public async Task DeleteAsync(int inspectionID)
        {
            // Only a row in the current domain with this InspectionID is looked up for deletion.
            var inspectionEntity = await sqlDatabase.Table<InspectionDTO>()
                .Where(GetDomainPredicate())
                .Where(a => a.InspectionID == inspectionID)
                .FirstOrDefaultAsync();

            await sqlDatabase.DeleteAsync(inspectionEntity);
        }
        /// <summary>
        /// Gets a list of WorkOrders from the Inspection
        /// </summary>
        /// <param name="inspectionID"></param>
        /// <returns></returns>
        public async Task<List<WorkOrderListVM>> GetInspectionWOs(int inspectionID)
        {
            // The inspection must exist in the current domain, since its serialized text is read
            // without a null check.
            var inspection = await sqlDatabase.Table<InspectionDTO>()
                .Where(GetDomainPredicate())
                .Where(a => a.InspectionID == inspectionID)
                .FirstOrDefaultAsync();

            var inspectionVM = SerializationHelper.Deserialize<InspectionVM>(inspection.Inspection);
            // A null WorkOrders collection yields an empty list; otherwise a new list holding the
            // same work orders is returned.
            if (inspectionVM.WorkOrders != null)
            {
                return inspectionVM.WorkOrders.ToList();
            }
            else
                return new List<WorkOrderListVM>();
        }

        /// <summary>
        /// Provide access to the current domain
        /// </summary>
        /// <returns></returns>
        private Expression<Func<InspectionDTO, bool>> GetDomainPredicate()
        {
            // The preference is read on every call, with 0 when it was never set, and the value is
            // captured in a local so the expression compares against a constant, e.g. DomainID 5
            // gives a.DomainID == 5.
            int domainID = Preferences.Get("DomainID",0);
            return a => a.DomainID == domainID;
        }

        /// <summary>
        /// Check if the inspection repositroy entity table has been populated 
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckIfDomainExists()
        {
            // All rows of the current domain are loaded and the result is true when at least one
            // exists.
            if (((await sqlDatabase.Table<InspectionDTO>().Where(GetDomainPredicate()).ToListAsync()).Any()))
                return true;
            else
                return false;
        }

       
        /// <summary>
        /// Upserts one inspection in the current domain: an existing row keeps its ID and is
        /// updated, and a missing one is inserted.
        /// </summary>
        public async Task SaveReloadedInspection(InspectionVM inspection)
        {
            try
            {
                var inspectionEntity = InspectionMapper.Map_InspectionVM_InspectionDTO(inspection);
                var storedInspection = await sqlDatabase.Table<InspectionDTO>()
                  .Where(GetDomainPredicate())
                  .Where(a => a.InspectionID == inspectionEntity.InspectionID)
                  .FirstOrDefaultAsync();
               

                if (storedInspection != null)
                {
                    inspectionEntity.ID = storedInspection.ID;      //preserve the table ID
                    // The stored ID was copied first so this update targets the existing row
                    // rather than a new one.
                    await sqlDatabase.UpdateAsync(inspectionEntity);

                }
                else
                {
                    await sqlDatabase.InsertOrReplaceAsync(inspectionEntity);
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so failures reach the caller with their
                // original stack.
                throw;
            }
        }

     
        /// <summary>
        /// Same upsert as SaveReloadedInspection, applied one item at a time with a lookup and a
        /// write per inspection and no surrounding transaction, so an error partway leaves earlier
        /// items saved.
        /// </summary>
        public async Task SaveReloadedInspectionList(IEnumerable<InspectionVM> inspectionVM)
        {
            try
            {
                //save the Inspections locally 
                var inspectionEntities = inspectionVM.Select(InspectionMapper.Map_InspectionVM_InspectionDTO).ToList();

                foreach (var inspection in inspectionEntities)
                {
                    InspectionDTO storedInspection = await sqlDatabase.Table<InspectionDTO>()
                      .Where(GetDomainPredicate())
                      .Where(a => a.InspectionID == inspection.InspectionID)
                      .FirstOrDefaultAsync();

                    if (storedInspection != null)
                    {
                        inspection.ID = storedInspection.ID;  //preserve the table ID
                        await sqlDatabase.UpdateAsync(inspection);
                    }
                    else
                    {
                        // A missing inspection is added with InsertAsync rather than
                        // insert-or-replace.
                        await sqlDatabase.InsertAsync(inspection);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

      


        //Offline saving objects

      

        /// <summary>
        /// Save Inspection zone list
        /// </summary>
        /// <param name="inspectionZones"></param>
        public async Task OL_SaveInspectionZonesAsync(IEnumerable<InspectionZoneVM> inspectionZones)
        {
            try
            {
                var inspectionZonesEntities = inspectionZones.Select(p => InspectionMapper.Map_InspectionZoneVM_InspectionZoneDTO(p)).ToList();
                // Rows are appended in one transaction without checking for existing ones, so
                // saving the same zones twice stores them twice unless InitCustomFields cleared
                // the table first.
                await sqlDatabase.InsertAllAsync(inspectionZonesEntities, runInTransaction: true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Inspection custom field list
        /// </summary>
        /// <param name="inspectionCustomFields"></param>
        public async Task OL_SaveInsCustomFieldAsync(IEnumerable<InspectionCustomFieldVM> inspectionCustomFields)
        {
            try
            {
                var inspectionFieldEntities = inspectionCustomFields.Select(p => InspectionMapper.Map_InspectionCustomFieldVM_InspectionCustomFieldDTO(p)).ToList();
                // Appends all custom fields in one transaction with no duplicate check.
                await sqlDatabase.InsertAllAsync(inspectionFieldEntities, runInTransaction: true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Inspection custom field option list
        /// </summary>
        /// <param name="insCustomFieldOptions"></param>
        public async Task OL_SaveInsCustomFieldOptionAsync(IEnumerable<InsCustomFieldOptionVM> insCustomFieldOptions)
        {
            try
            {
                var insCustomFieldOptionEntities = insCustomFieldOptions.Select(p => InspectionMapper.Map_InsCustomFieldOptionVM_InsCustomFieldOptionDTO(p)).ToList();
                // Appends all options in one transaction with no duplicate check.
                await sqlDatabase.InsertAllAsync(insCustomFieldOptionEntities, runInTransaction: true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the attribute zones for one inspection type: fields of that type are mapped with
        /// all zones and options, grouped by zone, and sorted by SortOrder inside each group; when
        /// typeId is null each group's InspectionTypeID is 0.
        /// </summary>
        public async Task<List<TypeAttributeZoneVM>> OL_FetchInpectionCustomFields(int? typeId)
        {
            try
            {              
                List<InspectionCustomFieldDTO> results = new List<InspectionCustomFieldDTO>();
                List<InsCustomFieldOptionDTO> options = new List<InsCustomFieldOptionDTO>();
                List<InspectionZoneDTO> zones = new List<InspectionZoneDTO>();

                // All three tables are loaded in full, and the type filter is applied in memory
                // afterwards.
                results = await sqlDatabase.Table<InspectionCustomFieldDTO>().ToListAsync();
                options = await sqlDatabase.Table<InsCustomFieldOptionDTO>().ToListAsync();
                zones = await sqlDatabase.Table<InspectionZoneDTO>().ToListAsync();

                // Zones and options are mapped once and handed to every field mapping, so each
                // field can take its own options and zone from them.
                var customFieldZones = zones.Select(InspectionMapper.Map_InspectionZoneDTO_InspectionZoneVM).ToList();
                var customFieldOptions = options.Select(InspectionMapper.Map_InsCustomFieldOptionDTO_InsCustomFieldOptionVM).ToList();

                return results
                    .Where(e => e.InspectionTypeID == typeId).ToList()
                    .Select(f => InspectionMapper.Map_InspectionCustomFieldDTO_InspectionCustomFieldVM(f, customFieldOptions, customFieldZones))
                     .ToList()
                     .GroupBy(c => c.Zone ?? "Inspection Attributes",
                        cust => cust,
                        (key, value) => new TypeAttributeZoneVM()
                        {
                            InspectionTypeID = typeId.HasValue ? typeId.Value : 0,
                            CustomFields = value.OrderBy(c => c.SortOrder).Select(i => InspectionMapper.Map_InspectionFieldVM_CustomFieldVM(i, i.InsCustomFieldOptions)).ToList(),
                            Zone = key.Equals(string.Empty) ? "User Defined" : key
                        })
                     .OrderByDescending(z => z.SortOrder)
                     .ToList();

            }
            catch (Exception)
            {
                throw;
            }
        }      
       
    }
}
