/*
 * Reads lookup and custom-field metadata from the local SQLite connection `sqlDatabase` and turns
 * the rows into view models through `LookupMappers`. Some methods scope their rows to the current
 * domain, which `GetDomain` reads from `Preferences`. `GetClass` reads the in-memory
 * `Config.MasterLookups.Classes` list instead of the database. Each method catches any exception
 * and rethrows it unchanged. `InitCustomFieldTables` drops and recreates its tables, so data
 * loaded into those tables beforehand is lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models;
using WelveVo.Models.Common;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Loads every custom field and option row, then filters in memory. Fields are kept by
        /// object name (case-insensitive) and by visibility. After that, the assessment type alone
        /// decides which fields stay when `typeId` is given; otherwise task, department, parent
        /// department or global scope decides. The result is mapped to view models and sorted.
        /// </summary>
        public async Task<List<CustomFieldVM>> FetchCustomFields(string objectName, int? taskId = null, int? departmentId = null, int? typeId = null)
        {
            try
            {
                IEnumerable<CustomFieldDTO> fields;
                // After this, both ids are non-null, so a missing id compares as 0 in the filters
                // and ordering below.
                departmentId = departmentId ?? 0;
                taskId = taskId ?? 0;
                int? parentDeptID = null;

                // `parentDeptID` stays null when no department id was given or the department is
                // not in the tree.
                if (departmentId > 0)
                {
                    var department = (await GetAllDepartments() as List<TreeVM>).FirstOrDefault(arg => arg.id == departmentId);
                    parentDeptID = department?.ParentId;
                }
                var options = new List<CustomFieldOptionDTO>();
                // All options are loaded unfiltered; the mapper receives the whole option list
                // alongside each field.
                options = await sqlDatabase.Table<CustomFieldOptionDTO>().ToListAsync();
                // `IsHidden != true` keeps both false and null, so only fields explicitly marked
                // hidden are dropped.
                fields = (await sqlDatabase.Table<CustomFieldDTO>().ToListAsync()).Where(c =>
                     c.ObjectName.Equals(objectName, StringComparison.OrdinalIgnoreCase) && c.IsHidden != true);

                if (typeId.HasValue)
                {
                    typeId = typeId ?? 0;
                    // With a type id, task and department scoping is skipped entirely.
                    fields = fields.Where(c => c.AssesmentTypeID == typeId);
                }
                else
                {
                    // Example: department 5 whose parent is 2, with no task (so `taskId` is 0).
                    // This keeps fields with `TaskID` 0, fields with `DepartmentID` 5 or 2, and
                    // fields with neither a department nor a task. Without a parent, the third
                    // clause repeats the department test.
                    fields = fields.Where(c =>
                        c.TaskID == taskId
                        || c.DepartmentID == departmentId
                        || (parentDeptID.HasValue ? c.DepartmentID == parentDeptID : c.DepartmentID == departmentId)
                        || (c.DepartmentID == null && c.TaskID == null));
                }
                // Options are mapped once here rather than once per field inside the select below.
                List<CustomFieldOptionVM> customFieldOptions = options.Select(LookupMappers.Map_CustomFieldOptionDTO_CustomFieldOptionVM).ToList();
                List<CustomFieldVM> fieldData = fields.Select(f =>
                {
                    return LookupMappers.Map_CustomFieldDTO_CustomFieldVM(f, customFieldOptions);
                }).ToList();

                // `departmentId` is non-null after the defaulting at the top, so the ordering here
                // is by department, then task, then `SortOrder`.
                if (departmentId.HasValue)
                {
                    fieldData = fieldData.
                        OrderBy(t => t.DepartmentID).
                        ThenBy(t => t.TaskID).
                        ThenBy(w => w.SortOrder).ToList();
                }
                else if (taskId.HasValue)
                {
                    fieldData =
                        fieldData.
                        OrderBy(t => t.TaskID).
                        ThenBy(w => w.SortOrder).ToList();
                }
                else if (typeId.HasValue)
                {
                    fieldData =
                        fieldData.
                        OrderBy(t => t.AssesmentTypeID).
                        ThenBy(w => w.SortOrder).ToList();
                }
                else
                {
                    fieldData =
                        fieldData.
                        OrderBy(w => w.SortOrder).ToList();
                }
                return fieldData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a flat, indented list of categories for tree display. The recursive query starts
        /// at root categories, whose parent is NULL or empty, and adds each child with its parent's
        /// level plus one. The recursive part is ordered by level descending, so SQLite works
        /// through its queue depth-first and each category is followed by its descendants.
        /// </summary>
        public async Task<List<TreeVM>> GetCategoryTree()
        {
            try
            {
                string sql = @"WITH recursive items(CategoryID, CategoryName, Level, ParentCategoryID)
                 AS (
                    SELECT CategoryID, CategoryName, 0 AS Level, ParentCategoryID
                    FROM CategoryDTO
                    WHERE ParentCategoryId IS NULL or ParentCategoryID = ''
                    UNION ALL
                    SELECT i.CategoryID, i.CategoryName, Level + 1, i.ParentCategoryID
                    FROM CategoryDTO i
                    INNER JOIN items itms ON itms.CategoryID = i.ParentCategoryID ORDER BY 3 DESC
                )SELECT * FROM items";
                var data = await sqlDatabase.QueryAsync<CategoryVM>(sql);

                List<TreeVM> categoryHierarchy = new List<TreeVM>();
                int level = 0;
                int offest = 0;
                // `TreeVM.Level` holds a pixel offset, not the depth. The offset grows by 20 when
                // a row is deeper than the previous one, shrinks by 20 when it is shallower, and
                // resets to 0 at a root. Example: depths 0, 1, 2, 1, 0 give offsets 0, 20, 40, 20,
                // 0.
                data.ForEach(c =>
                {
                    if (c.Level > level) { offest = offest + 20; }
                    if (c.Level < level) { offest = offest - 20; }
                    if (c.Level == 0) { offest = 0; }
                    categoryHierarchy.Add(new TreeVM
                    {
                        id = c.CategoryID,
                        ParentId = c.ParentCategoryID,
                        Name = c.CategoryName,
                        text = c.CategoryName,
                        Level = offest,
                        NodeType = "Category"
                    });
                    // The depth is remembered so the next row can be compared against it.
                    level = c.Level;
                });
                return categoryHierarchy;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true when the current domain has at least one department or one category row.
        /// Both lists are fully loaded before the check.
        /// </summary>
        public async Task<bool> CheckIfDomainExists()
        {
            try
            {
                int domainID = GetDomain();
                var departments = await sqlDatabase.Table<DepartmentDTO>().Where(t => t.DomainID == domainID).ToListAsync();
                var categories = await sqlDatabase.Table<CategoryDTO>().Where(t => t.DomainID == domainID).ToListAsync();
                if (departments.Any() || categories.Any()) { return true; }
                return false;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the first object row whose name equals `moduleName`; when none matches, the
        /// mapper receives null.
        /// </summary>
        public async Task<QuarevikObjectVM> GetObject(string moduleName)
        {
            try
            {
                var ObjectDTO = await sqlDatabase.Table<ObjectDTO>().Where(p => p.ObjectName == moduleName).FirstOrDefaultAsync();
                return LookupMappers.Map_ObjectDTO_ObjectVM(ObjectDTO);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as above, keyed by object id.
        /// </summary>
        public async Task<QuarevikObjectVM> GetObject(int objectID)
        {
            try
            {
                var ObjectDTO = await sqlDatabase.Table<ObjectDTO>().Where(p => p.ObjectID == objectID).FirstOrDefaultAsync();
                return LookupMappers.Map_ObjectDTO_ObjectVM(ObjectDTO);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the fields of a module that are flagged `ShowInFilter`. The name is compared
        /// inside the query, not with the case-insensitive match used in `FetchCustomFields`.
        /// </summary>
        public async Task<IList<CustomFieldVM>> GetCustomFieldList(string moduleName)
        {
            try
            {
                var customField = await sqlDatabase.Table<CustomFieldDTO>().Where(t => t.ObjectName == moduleName && t.ShowInFilter == true).ToListAsync();
                return customField.Select(LookupMappers.Map_CustomFieldDTO_CustomFieldListVM).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the list of units `UOM` can be converted to, and appends `UOM` itself at the end.
        /// Example: for "EA" with rows EA→BOX and EA→EA, the result is the mapped EA→BOX row
        /// followed by an entry whose `Text` is "EA". Rows that convert a unit to itself are
        /// skipped.
        /// </summary>
        public async Task<IList<LookupVM>> GetUOMSaleList(string UOM)
        {
            try
            {
                var uomSaleList = new List<LookupVM>();
                foreach (var uomConvert in await sqlDatabase.Table<UOMConvertDTO>().Where(r => r.ConvFrom == UOM).ToListAsync())
                {
                    if (uomConvert.ConvFrom == UOM && uomConvert.ConvTo != UOM)
                    {
                        LookupMappers.Map_UOMConvertDTO_LookupVM(uomConvert);
                        uomSaleList.Add(LookupMappers.Map_UOMConvertDTO_LookupVM(uomConvert));
                    }

                    else if (uomConvert.ConvTo == UOM && uomConvert.ConvFrom != UOM)
                    {
                        LookupMappers.Map_UOMConvertDTO_LookupVM(uomConvert);
                        uomSaleList.Add(LookupMappers.Map_UOMConvertDTO_LookupVM(uomConvert));
                    }
                }
                // Only `Text` is set on this entry, so the other fields keep their defaults.
                var selected = new LookupVM
                {
                    Text = UOM,
                };
                uomSaleList.Add(selected);
                return uomSaleList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the parent of the given class, not the class itself. It looks up both the class
        /// and its parent in the cached `Config.MasterLookups.Classes`. Only rows for the current
        /// domain, or global rows whose `DomainID` is null, are considered.
        /// </summary>
        public async Task<ClassVM> GetClass(int classId)
        {
            try
            {
                int domainID = GetDomain();
                var currentClass =
                    Config.MasterLookups.Classes.Where(
                        c => c.ClassID == classId && (c.DomainID == domainID || c.DomainID == null)).FirstOrDefault();
                return Config.MasterLookups.Classes.Where(c => c.ClassID == currentClass.ParentClassID && (c.DomainID == domainID || c.DomainID == null)).FirstOrDefault();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ClassVM> GetParentClass(int classId)
        {
            try
            {
                // The recursive query starts at the class bound to the `?` parameter. It then
                // repeatedly joins on `ParentClassID`, collecting the class and all of its
                // ancestors.
                string sql = @" WITH ClassHierarchy (ClassID,  ParentClassID,ShowParentUDF) AS
                                         (
                                            SELECT
                                            ClassID,
                                            ParentClassID,
                                            ShowParentUDF
                                            FROM ClassDTO
                                            WHERE ClassID = ?";

                sql += @" UNION ALL

                                            SELECT
                                            e.ClassID,
                                            e.ParentClassID,
                                            e.ShowParentUDF
                                            FROM ClassDTO e
                                            INNER JOIN ClassHierarchy eh ON
			                               eh.ParentClassID= e.ClassID
			                             )
                                          SELECT ClassID,ShowParentUDF,ParentClassID FROM ClassHierarchy ";
                var data = await sqlDatabase.QueryAsync<ClassDTO>(sql, classId);

                //set child class into currentClass
                var currentClass = data.FirstOrDefault(x => x.ClassID.Equals(classId));

                //checking parent id
                if (currentClass != null)
                {
                    // Walks the collected rows upward in memory until it reaches a class with no
                    // parent. Example: class 7 with parent 3, and 3 with no parent, ends at class
                    // 3.
                    while (currentClass.ParentClassID != null)
                    {
                        //if found parent set parent to currentClass
                        int? id = currentClass.ParentClassID;
                        currentClass = data.FirstOrDefault(x => x.ClassID.Equals(id));
                    }
                }
                //get the final parent class
                var classdata = await sqlDatabase.Table<ClassDTO>()
                            .Where(c => c.ClassID == currentClass.ClassID)
                            .FirstOrDefaultAsync();

                //convert ClassDTO to ClassVM
                return LookupMappers.Map_ClassDTO_ClassVM(classdata);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the shape-file layers belonging to the current domain.
        /// </summary>
        public async Task<List<ShapeFileVM>> GetAssetLayers()
        {
            try
            {
                int domainID = GetDomain();
                var shapeFile = await sqlDatabase.Table<ShapeFileDTO>().Where(t => t.DomainID == domainID).ToListAsync();
                return shapeFile.Select(x => LookupMappers.Map_ShapeFileDTO_ShapeFileVM(x)).ToList();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A missing key yields an empty string, so callers cannot tell a missing option from an
        /// option whose value is empty.
        /// </summary>
        public async Task<string> GetCompanyOption(string key)
        {
            try
            {
                CompanyOptionDTO companyOption = await sqlDatabase.Table<CompanyOptionDTO>().Where(c => c.Key == key).FirstOrDefaultAsync();
                if (companyOption != null)
                {
                    return companyOption.Value;
                }
                return string.Empty;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every view caption, with no domain filter.
        /// </summary>
        public async Task<List<ViewCaptionVM>> FetchViewCaption()
        {
            try
            {
                return (await sqlDatabase.Table<ViewCaptionDTO>().ToListAsync()).
                     Select(x => LookupMappers.Map_ViewCaptionDTO_ViewCaptionVM(x)).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// get the domain ID for current user
        /// </summary>
        /// <returns></returns>
        private int GetDomain()
        {
            try
            {
                // When no domain id has been stored, 0 is returned, and domain-scoped queries then
                // look for `DomainID` 0.
                return Preferences.Get("DomainID", 0);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Drops and recreates the custom field, custom field option and employee role tables. This
        /// deletes every stored row in them and builds each table from the current DTO definition.
        /// Callers must reload the data afterwards.
        /// </summary>
        public async Task InitCustomFieldTables()
        {
            try
            {
                await sqlDatabase.DropTableAsync<CustomFieldDTO>();
                await sqlDatabase.CreateTableAsync<CustomFieldDTO>();
                await sqlDatabase.DropTableAsync<CustomFieldOptionDTO>();
                await sqlDatabase.CreateTableAsync<CustomFieldOptionDTO>();
                //create table EmployeeRoleDTO
                await sqlDatabase.DropTableAsync<EmployeeRoleDTO>();
                await sqlDatabase.CreateTableAsync<EmployeeRoleDTO>();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
