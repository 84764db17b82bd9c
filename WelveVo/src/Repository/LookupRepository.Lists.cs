/*
 * Reads lookup and reference data from the local SQLite database and turns each row into a view
 * model through LookupMappers, for flat lists, tree nodes and single records. Most queries narrow
 * rows to the domain ID from GetDomain, or in GetClasses from the DomainID preference, and many
 * also admit shared rows whose DomainID is null or 0, while others match the domain exactly and a
 * few apply no domain filter. Filtering runs in SQL through the sqlite-net Table query, while most
 * sorting happens in memory after the rows are loaded. GetCause, GetTaskType, GetTask and
 * GetLeadSupervisorByCrew return null when no row matches. The methods share only the sqlDatabase
 * connection and keep no state of their own between calls.
 */
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Loads every assessment type with no domain filter and sorts the mapped items by their
        /// display text.
        /// </summary>
        public async Task<IList<LookupVM>> GetAssesmentTypes()
        {
            try
            {
                var ret = await sqlDatabase.Table<AssesmentTypeDTO>().ToListAsync();
                var list = new List<LookupVM>();
                foreach (var consObj in ret)
                {
                    list.Add(LookupMappers.Map_AssesmentTypeDTO_LookupVM(consObj));
                }
                return list.OrderBy(t => t.Text).ToList();
            }
            catch (Exception e)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the database error unchanged.
                throw;
            }
        }

        public async Task<IList<LookupVM>> GetOptions(string optionName)
        {
            try
            {
                int  domainID = GetDomain();
                // Keeps rows for the requested option name whose DomainID is the current domain or
                // null, so options without a domain appear in every domain's list.
                var ret = await sqlDatabase.Table<OptionDTO>().Where(o => o.OptionName == optionName && (o.DomainID == domainID || o.DomainID == null)).ToListAsync();
                // The order comes from SortOrder rather than from the text, and the mapped list
                // keeps that order.
                ret = ret.OrderBy(t => t.SortOrder).ToList();
                var list = new List<LookupVM>();
                foreach (var opt in ret)
                {
                    list.Add(LookupMappers.Map_OptionDTO_LookupVM(opt));
                }
                return list.ToList();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<LookupVM> GetOption(string optionID, string optionName)
        {
            try
            {
                int domainID = GetDomain();

                // Matching on option ID, option name and domain can still return several rows, for
                // example one for the current domain and one with a null DomainID. The first row
                // in the unordered result is returned, or null if none match.
                var ret = await sqlDatabase.Table<OptionDTO>().Where(o => o.OptionID == optionID && o.OptionName == optionName && (o.DomainID == domainID || o.DomainID == null)).ToListAsync();
                var list = new List<LookupVM>();
                foreach (var opt in ret)
                {
                    list.Add(LookupMappers.Map_OptionDTO_LookupVM(opt));
                }
                return list.FirstOrDefault();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<IList<TreeVM>> GetCategories(int? parentCategoryId = null)
        {
            try
            {
                int domainID = GetDomain();

                // The default null parent selects categories whose ParentCategoryID is null. Here,
                // shared rows are those with DomainID 0 rather than null.
                var ret = await sqlDatabase.Table<CategoryDTO>().Where(c => c.ParentCategoryID == parentCategoryId && (c.DomainID == domainID || c.DomainID == 0)).OrderBy(x => x.CategoryName).ToListAsync();
                var list = new List<TreeVM>();
                foreach (var cat in ret)
                {
                    list.Add(LookupMappers.Map_CategoryDTO_TreeVM(cat));
                }
                // This in-memory sort on the mapped text replaces the SQL sort by CategoryName.
                // OrderBy is stable, so items with equal text keep the name order.
                return list.OrderBy(t => t.text).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
        }

      
        public async Task<IList<TreeVM>> GetClasses(int? parentClassId = null)
        {
            try
            {
                // Reads the domain directly from the DomainID preference instead of calling
                // GetDomain, so it yields 0 when the preference is not set.
                int domainID = Xamarin.Essentials.Preferences.Get("DomainID",0);

                // Shared classes here are those with a null DomainID, and the default null parent
                // selects classes without a parent.
                var ret = await sqlDatabase.Table<ClassDTO>().Where(c => c.ParentClassID == parentClassId && (c.DomainID == domainID || c.DomainID == null)).OrderBy(x => x.ClassName).ToListAsync();
                var list = new List<TreeVM>();
                foreach (var cat in ret)
                {
                    list.Add(LookupMappers.Map_ClassDTO_TreeVM(cat));
                }
                return list.OrderBy(t => t.text).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<IList<LookupVM>> GetDepartments(int? parentDepartmentID = null)
        {
            int domainID = GetDomain();
            // Only rows whose DomainID equals the current domain are returned, with no shared
            // rows. They are then ordered in memory by SortOrder.
            var ret = await sqlDatabase.Table<DepartmentDTO>().Where(c => c.ParentDepartmentID == parentDepartmentID && c.DomainID == domainID).ToListAsync();
            ret = ret.OrderBy(t => t.SortOrder).ToList();
            var list = new List<LookupVM>();
            foreach (var dep in ret)
            {
                list.Add(LookupMappers.Map_DepartmentDTO_LookupVM(dep));
            }
            return list.ToList();
        }

        /// <summary>
        /// Runs the same query and SortOrder ordering as GetDepartments; only the mapper applied to
        /// each row differs.
        /// </summary>
        public async Task<IList<LookupVM>> GetCAINDepartments(int? parentDepartmentID = null)
        {
            int domainID = GetDomain();

            var ret = await sqlDatabase.Table<DepartmentDTO>().Where(c => c.ParentDepartmentID == parentDepartmentID && c.DomainID == domainID).ToListAsync();
            ret = ret.OrderBy(t => t.SortOrder).ToList();
            var list = new List<LookupVM>();
            foreach (var dep in ret)
            {
                list.Add(LookupMappers.Map_CAINDepartmentDTO_LookupVM(dep));
            }
            return list.ToList();
        }

        public async Task<IList<TreeVM>> GetPILocations(int level, int warehouseID, int parentLocationID = 0)
        {
            int domainID = GetDomain();

            // A parentLocationID of 0 becomes null, so the default call asks for locations with no
            // parent. For example, warehouse 5 with parent 0 returns the top-level locations of
            // warehouse 5, while parent 12 returns the children of location 12.
            var parentId = parentLocationID != 0 ? parentLocationID : (int?)null;
            // The rows are sorted by SortOrder before mapping, and level is handed unchanged to
            // the mapper for every node.
            var data = (await sqlDatabase.Table<PILocationDTO>().Where(c => c.WarehouseID == warehouseID && c.ParentLocationID == parentId && (c.DomainID == domainID || c.DomainID == 0)).ToListAsync()).OrderBy(t => t.SortOrder).ToList().Select(loc => LookupMappers.Map_PILocationDTO_TreeVM(loc, level)).ToList();
            // The final sort is by text. Because OrderBy is stable, SortOrder only decides the
            // order among locations with identical text.
            return data.OrderBy(t => t.text).ToList();
        }

        public async Task<IList<TreeVM>> GetPIWarehouses()
        {
            int domainID = GetDomain();

            // Returns warehouses of the current domain plus those with DomainID 0, sorted by
            // display text.
            var data = (await sqlDatabase.Table<WarehouseDTO>().Where(c => c.DomainID == domainID || c.DomainID == 0).ToListAsync()).Select(w => LookupMappers.Map_WarehouseDTO_TreeVM(w)).ToList();
            return data.OrderBy(t => t.text).ToList();
        }

        public async Task<IList<TreeVM>> GetPIClasses(int level, int? parentClassID = null)
        {
            int domainID = GetDomain();

            // Both 0 and null mean no parent, and any other value is kept, so passing 0 and using
            // the default null run the same root query.
            var parentId = parentClassID == 0 ? (int?)null : parentClassID;
            var data = (await sqlDatabase.Table<PIClassDTO>().Where(c => c.ParentClassID == parentId && (c.DomainID == domainID || c.DomainID == 0)).ToListAsync()).Select(c => LookupMappers.Map_PIClassDTO_TreeVM(c, level)).ToList();
            return data.OrderBy(t => t.text).ToList();
        }

        public async Task<List<LookupVM>> GetPICategories()
        {
            int domainID = GetDomain();

            // Unlike GetPIClasses, there is no parent filter here, so classes of every level come
            // back as one flat list sorted by text.
            var items = (await sqlDatabase.Table<PIClassDTO>().Where(c => c.DomainID == domainID || c.DomainID == 0).ToListAsync()).Select(LookupMappers.Map_PIClassDTO_LookupVM).ToList();
            return items.OrderBy(t => t.Text).ToList();
        }

        public async Task<IList<FilterOptionVM>> GetFilterOptions(string moduleID)
        {
            try
            {
                // No domain filter applies, and the options stay in the order the database yields
                // them.
                var result = await sqlDatabase.Table<FilterOptionDTO>().Where(c => c.ModuleID == moduleID).ToListAsync();
                var list = new List<FilterOptionVM>();
                foreach (var opt in result)
                {
                    list.Add(LookupMappers.Map_FilterOptionDTO_FilterOptionVM(opt));
                }
                return list;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<EntityCaptionVM> GetEntityCaption(string module, string field)
        {
            try
            {
                // Only the first caption matching both the entity and the field is used. That row
                // is passed to the mapper even when no row matched.
                var result = await sqlDatabase.Table<EntityCaptionDTO>().Where(e => e.Entity == module && e.Field == field).FirstOrDefaultAsync();
                return LookupMappers.Map_EntityCaptionDTO_EntityCaptionVM(result);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<List<EntityCaptionVM>> FetchEntityCaptions(string module)
        {
            try
            {
                // Captions under the "Common" entity are returned alongside the module's own, so a
                // screen gets shared and module-specific captions in one list.
                var result = await sqlDatabase.Table<EntityCaptionDTO>().Where(e => e.Entity == module || e.Entity == "Common").ToListAsync();
                return result.Select(LookupMappers.Map_EntityCaptionDTO_EntityCaptionVM).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<string> GetViewCaption(string moduleName, string field)
        {
            try
            {
                var result = await sqlDatabase.Table<ViewCaptionDTO>().Where(e => e.Module == moduleName && e.Label == field).FirstOrDefaultAsync();
                // With no caption row for the label the caption is empty.
                return result?.Caption ?? string.Empty;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<string> GetSystemMessage(string code)
        {
            try
            {
                // Looks up a single message by its code and returns its text.
                var result = await sqlDatabase.Table<SystemMessageDTO>().Where(e => e.Code == code).FirstOrDefaultAsync();
                return result.Message;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<List<LookupVM>> GetLocations( int warehouseID, int locationID)
        {
            int domainID = GetDomain();

            // Returns every other location in the warehouse, excluding locationID itself, for the
            // current domain only. Parent levels are ignored, so nested locations are included;
            // the result is sorted by text.
            var result = await sqlDatabase.Table<PILocationDTO>().Where( c => c.WarehouseID == warehouseID && c.LocationID != locationID).Where(t => t.DomainID == domainID).ToListAsync();
            var list = new List<LookupVM>();
            foreach (var item in result)
            {
                list.Add(LookupMappers.Map_PILocationDTO_LookupVM(item));
            }
            return list.OrderBy(t => t.Text).ToList();
        }

        public async Task<List<LookupVM>> GetPILocation(bool isWarehouse, int? parentId = null)
        {
            int domainID = GetDomain();
            var result = new List<PILocationDTO>();
            // When isWarehouse is true, parentId is read as a warehouse ID and only locations with
            // no parent location are taken. Otherwise, it is a parent location ID and the
            // warehouse is not checked.
            if (isWarehouse)
            {
                result = await sqlDatabase.Table<PILocationDTO>().Where(c => c.WarehouseID == parentId && c.ParentLocationID == null).Where(t => t.DomainID == domainID).ToListAsync();
            }
            else
            {
                result = await sqlDatabase.Table<PILocationDTO>().Where(c => c.ParentLocationID == parentId).Where(t => t.DomainID == domainID).ToListAsync();
            }
            // Both branches are ordered by SortOrder, not by text.
            result = result.OrderBy(t => t.SortOrder).ToList();
            var list = new List<LookupVM>();
            foreach (var item in result)
            {
                list.Add(LookupMappers.Map_PILocationDTO_LookupVM(item));
            }
            return list;
        }

        public async Task<List<LookupVM>> GetPIClass(int? parentId = null)
        {
            int domainID = GetDomain();

            // Returns children of parentId in the current domain only, left in database order. A
            // null parentId selects classes whose ParentClassID is null.
            var result = await sqlDatabase.Table<PIClassDTO>().Where(c => c.ParentClassID == parentId).Where(t => t.DomainID == domainID).ToListAsync();
            var list = new List<LookupVM>();
            foreach (var item in result)
            {
                list.Add(LookupMappers.Map_PIClassDTO_LookupVM(item));
            }
            return list;
        }

        public async Task<List<LookupVM>> GetWarehouses()
        {
            try
            {
                int domainID = GetDomain();

                var result = await sqlDatabase.Table<WarehouseDTO>().Where(w => w.DomainID == domainID).ToListAsync();
                var list = new List<LookupVM>();
                foreach (var item in result)
                {
                    list.Add(LookupMappers.Map_WarehouseDTO_LookupVM(item));
                }
                return list;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public async Task<CauseVM> GetCause(int causeID)
        {
            // Returns null when no cause has this ID, so the mapper is never given a null row. The
            // same check guards GetTaskType, GetTask and GetLeadSupervisorByCrew.
            var cause = await sqlDatabase.Table<CauseDTO>().Where(c => c.CauseID == causeID).FirstOrDefaultAsync();
            return cause == null ? null : LookupMappers.Map_CauseDTO_CauseVM(cause);
        }

        public async Task<TaskTypeVM> GetTaskType(int taskTypeID)
        {
            var taskType = await sqlDatabase.Table<TaskTypeDTO>().Where(t => t.TaskTypeID == taskTypeID).FirstOrDefaultAsync();
            return taskType == null ? null : LookupMappers.Map_TaskTypeDTO_TaskTypeVM(taskType);
        }

        public async Task<TaskVM> GetTask(int taskID)
        {
            var task = await sqlDatabase.Table<TaskDTO>().Where(t => t.TaskID == taskID).FirstOrDefaultAsync();
            return task == null ? null : LookupMappers.Map_TaskDTO_TaskVM(task);
        }

        public async Task<CrewVM> GetLeadSupervisorByCrew(int crewID)
        {
            // Looks up the crew row by crewID and maps the whole row to CrewVM.
            var crew = await sqlDatabase.Table<CrewDTO>().Where(c => c.CrewID == crewID).FirstOrDefaultAsync();
            return crew == null ? null : LookupMappers.Map_CrewDTO_CrewVM(crew);
        }

        public async Task<IList<LookupVM>> GetMeterTypes()
        {
            // Only active meter types are listed, sorted by text.
            var meterTypes = await sqlDatabase.Table<MeterTypeDTO>().Where(m => m.IsActive == true).ToListAsync();
            return meterTypes.Select(LookupMappers.Map_MeterTypeDTO_LookupVM).OrderBy(t => t.Text).ToList();
        }

        public async Task<List<MeterTypeDTO>> GetMeterTypes(System.Linq.Expressions.Expression<Func<MeterTypeDTO, bool>> predicate)
        {
            // The caller's predicate becomes part of the SQL query, so it may use only expressions
            // the SQLite library can translate. The rows come back unmapped as DTOs.
            return await sqlDatabase.Table<MeterTypeDTO>().Where(predicate).ToListAsync();
        }

        public async Task<IList<Models.GIS.AssetShapeFileVM>> FetchLayers()
        {
            var domainID = GetDomain();
            // Layers are limited to the current domain, with no shared rows.
            var layers = await sqlDatabase.Table<LayersDTO>().Where(l => l.DomainID == domainID).ToListAsync();
            return layers.Select(LookupMappers.Map_LayersDTO_ShapeFileVM).ToList();
        }

        public async Task<IList<TreeVM>> GetAllDepartments()
        {
            // Loads every department regardless of domain or parent and maps each to a tree node
            // without sorting.
            var departments = await sqlDatabase.Table<DepartmentDTO>().ToListAsync();
            return departments.Select(LookupMappers.Map_DepartmentDTO_TreeVM).ToList();
        }
    }
}
