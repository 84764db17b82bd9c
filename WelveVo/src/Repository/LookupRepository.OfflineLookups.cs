/*
 * Builds one in-memory bundle of lookup data for offline use by reading each lookup table from the
 * local database in sqlDatabase and turning every row into its view model through the
 * LookupMappers helpers. The single method reads the tables one after another and awaits each read
 * before starting the next, so the reads never overlap on the shared connection. Most tables fill
 * one list property each. The shared options table is split into several lists by its OptionName
 * value, the logged-in employee table gives a single record, and the company options table becomes
 * a key/value dictionary. Any failure along the way stops the whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AMModels = WelveVo.Models;
using AMEntities = WelveVo.Entities;
using AMMappers = WelveVo.Mappers;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Returns a new MasterLookupVM on each call and caches nothing here, so every call reads
        /// all the tables again in full. The order of the reads does not change the result, because
        /// each property is filled only from its own table.
        /// </summary>
        public async Task<AMModels.Common.MasterLookupVM> FetchOfflineLookups()
        {
            try
            {
                // The bundle is filled one property at a time; any property not assigned below
                // keeps whatever default MasterLookupVM gives it.
                var offlineLookup = new AMModels.Common.MasterLookupVM();
                // Each table is loaded whole, with no filter, and then projected row by row; an
                // empty table gives an empty list, not null.
                var viewcaptions = await sqlDatabase.Table<AMEntities.ViewCaptionDTO>().ToListAsync();
                offlineLookup.ViewCaptions = viewcaptions.Select(x => AMMappers.LookupMappers.Map_ViewCaptionDTO_ViewCaptionVM(x)).ToList();

                var departments = await sqlDatabase.Table<AMEntities.DepartmentDTO>().ToListAsync();
                offlineLookup.Departments = departments.Select(x => AMMappers.LookupMappers.Map_DepartmentDTO_DepartmentVM(x)).ToList();

                var entitycaptions = await sqlDatabase.Table<AMEntities.EntityCaptionDTO>().ToListAsync();
                offlineLookup.EntityCaptions = entitycaptions.Select(x => AMMappers.LookupMappers.Map_EntityCaptionDTO_EntityCaptionVM(x)).ToList();

                #region [ShapeFiles]
                var shapefiles = await sqlDatabase.Table<AMEntities.ShapeFileDTO>().ToListAsync();
                offlineLookup.ShapeFiles = shapefiles.Select(x => AMMappers.LookupMappers.Map_ShapeFileDTO_ShapeFileVM(x)).ToList();
                #endregion

                #region [Options]
                // The options table is read once and reused for every option-based list below,
                // instead of being queried again for each category.
                var options = await sqlDatabase.Table<AMEntities.OptionDTO>().ToListAsync();
                // Work order and service request priorities come from their own tables, not from
                // the options table, even though they are read inside this region.
                var woPriorities = await sqlDatabase.Table<AMEntities.WOPriorityDTO>().ToListAsync();
                var srPriorities = await sqlDatabase.Table<AMEntities.SRPriorityDTO>().ToListAsync();
                #endregion

                // Rows are split by exact, case-sensitive string comparison on OptionName. For
                // example, a row whose OptionName is "WOStatus" goes only into WOStatus. A row
                // spelled "wostatus", or with any name not tested here, appears in none of the
                // lists.
                offlineLookup.WOStatus = options.Where(t => t.OptionName == "WOStatus").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();
                offlineLookup.SRStatus = options.Where(t => t.OptionName == "SRStatus").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();
                offlineLookup.InspectionStatus = options.Where(t => t.OptionName == "InspectionStatus").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();
                offlineLookup.WOPriority = woPriorities.Select(x => AMMappers.LookupMappers.Map_WOPriorityDTO_WOPriorityVM(x)).ToList();
                offlineLookup.SRPriority = srPriorities.Select(x => AMMappers.LookupMappers.Map_SRPriorityDTO_SRPriorityVM(x)).ToList();

                // The customer address type list is built from rows whose OptionName is
                // "CustomerType", so the filter key differs from the property name it fills.
                offlineLookup.CustomerAddressType = options.Where(t => t.OptionName == "CustomerType").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();

                // BILevel and SafetyImpact are filtered the same way. A row whose OptionName
                // matches none of the keys used here is read but never mapped.
                offlineLookup.BILevel = options.Where(t => t.OptionName == "BILevel").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();
                offlineLookup.SafetyImpact = options.Where(t => t.OptionName == "SafetyImpact").Select(x => AMMappers.LookupMappers.Map_OptionDTO_OptionVM(x)).ToList();


                #region [Objects]
                var nexgenobjects = await sqlDatabase.Table<AMEntities.ObjectDTO>().ToListAsync();
                // ObjectDTO rows are stored under QuarevikObjects, so search for that property
                // name rather than for "Objects".
                offlineLookup.QuarevikObjects = nexgenobjects.Select(x => AMMappers.LookupMappers.Map_ObjectDTO_ObjectVM(x)).ToList();
                #endregion

                var employees = await sqlDatabase.Table<AMEntities.EmployeeDTO>().ToListAsync();
                offlineLookup.Employees = employees.Select(x => AMMappers.LookupMappers.Map_EmployeeDTO_EmployeeVM(x)).ToList();

                var equipments = await sqlDatabase.Table<AMEntities.EquipmentDTO>().ToListAsync();
                offlineLookup.Equipments = equipments.Select(x => AMMappers.LookupMappers.Map_EquipmentDTO_EquipmentVM(x)).ToList();

                var vendors = await sqlDatabase.Table<AMEntities.VendorDTO>().ToListAsync();
                offlineLookup.Vendors = vendors.Select(x => AMMappers.LookupMappers.Map_VendorDTO_VendorContractorVM(x)).ToList();

                var paytypes = await sqlDatabase.Table<AMEntities.PayTypeMasterDTO>().ToListAsync();
                offlineLookup.PayTypes = paytypes.Select(x => AMMappers.LookupMappers.Map_PayTypeMasterDTO_PayTypeMasterVM(x)).ToList();

                var crafts = await sqlDatabase.Table<AMEntities.CraftDTO>().ToListAsync();
                offlineLookup.Crafts = crafts.Select(x => AMMappers.LookupMappers.Map_CraftDTO_CraftVM(x)).ToList();

                var wotypes = await sqlDatabase.Table<AMEntities.WorkOrderTypeDTO>().ToListAsync();
                offlineLookup.WOTypes = wotypes.Select(x => AMMappers.LookupMappers.Map_WorkOrderTypeDTO_WorkOrderTypeVM(x)).ToList();

                var tasktypes = await sqlDatabase.Table<AMEntities.TaskTypeDTO>().ToListAsync();
                offlineLookup.TaskTypes = tasktypes.Select(x => AMMappers.LookupMappers.Map_TaskTypeDTO_TaskTypeVM(x)).ToList();

                var crews = await sqlDatabase.Table<AMEntities.CrewDTO>().ToListAsync();
                offlineLookup.Crews = crews.Select(x => AMMappers.LookupMappers.Map_CrewDTO_CrewVM(x)).ToList();

                var tasks = await sqlDatabase.Table<WelveVo.Entities.TaskDTO>().ToListAsync();
                offlineLookup.Tasks = tasks.Select(x => AMMappers.LookupMappers.Map_TaskDTO_TaskVM(x)).ToList();

                var srtypes = await sqlDatabase.Table<AMEntities.ServiceRequestTypeDTO>().ToListAsync();
                offlineLookup.SRTypes = srtypes.Select(x => AMMappers.LookupMappers.Map_ServiceRequestTypeDTO_ServiceRequestTypeVM(x)).ToList();

                var masteraddresses = await sqlDatabase.Table<AMEntities.MasterAddressDTO>().ToListAsync();
                offlineLookup.MasterAddresses = masteraddresses.Select(x => AMMappers.LookupMappers.Map_MasterAddressDTO_MasterAddressVM(x)).ToList();

                var causes = await sqlDatabase.Table<AMEntities.CauseDTO>().ToListAsync();
                offlineLookup.Causes = causes.Select(x => AMMappers.LookupMappers.Map_CauseDTO_CauseVM(x)).ToList();

                var resolutions = await sqlDatabase.Table<AMEntities.ResolutionDTO>().ToListAsync();
                offlineLookup.Resolutions = resolutions.Select(x => AMMappers.LookupMappers.Map_ResolutionDTO_ResolutionVM(x)).ToList();

                var resourceroles = await sqlDatabase.Table<AMEntities.ResourceRoleDTO>().ToListAsync();
                offlineLookup.ResourceRoles = resourceroles.Select(x => AMMappers.LookupMappers.Map_ResourceRoleDTO_ResourceRoleVM(x)).ToList();

                var assesmenttypes = await sqlDatabase.Table<AMEntities.AssesmentTypeDTO>().ToListAsync();
                offlineLookup.AssesmentTypes = assesmenttypes.Select(x => AMMappers.LookupMappers.Map_AssesmentTypeDTO_AssesmentTypeVM(x)).ToList();

                var piclasses = await sqlDatabase.Table<AMEntities.PIClassDTO>().ToListAsync();
                offlineLookup.PIClasses = piclasses.Select(x => AMMappers.LookupMappers.Map_PIClassDTO_PIClassVM(x)).ToList();

                var pilocations = await sqlDatabase.Table<AMEntities.PILocationDTO>().ToListAsync();
                offlineLookup.PILocations = pilocations.Select(x => AMMappers.LookupMappers.Map_PILocationDTO_PILocationVM(x)).ToList();

                var inspectionTypes = await sqlDatabase.Table<AMEntities.InspectionTypeDTO>().ToListAsync();
                offlineLookup.InspectionTypes = inspectionTypes.Select(x => AMMappers.LookupMappers.Map_InspectionTypeDTO_InspectionTypeVM(x)).ToList();

                var wotrips = await sqlDatabase.Table<AMEntities.WorkOrderTripDTO>().ToListAsync();
                offlineLookup.WOTrips = wotrips.Select(x => AMMappers.LookupMappers.Map_WorkOrderTripDTO_TripVM(x)).ToList();

                var uomConverts = await sqlDatabase.Table<AMEntities.UOMConvertDTO>().ToListAsync();
                offlineLookup.UOMConvertList = uomConverts.Select(x => AMMappers.LookupMappers.Map_UOMConvertDTO_UOMConvertVM(x)).ToList();

                var warehouses = await sqlDatabase.Table<AMEntities.WarehouseDTO>().ToListAsync();
                offlineLookup.Warehouses = warehouses.Select(x => AMMappers.LookupMappers.Map_WarehouseDTO_WarehouseVM(x)).ToList();

                var searchFilterOptions = await sqlDatabase.Table<AMEntities.FilterOptionDTO>().ToListAsync();
                offlineLookup.SearchFilterOptions = searchFilterOptions.Select(x => AMMappers.LookupMappers.Map_FilterOptionDTO_FilterOptionVM(x)).ToList();

                var projects = await sqlDatabase.Table<AMEntities.ProjectDTO>().ToListAsync();
                offlineLookup.Projects = projects.Select(x => AMMappers.LookupMappers.Map_ProjectDTO_ProjectVM(x)).ToList();

                var classes = await sqlDatabase.Table<AMEntities.ClassDTO>().ToListAsync();
                offlineLookup.Classes = classes.Select(x => AMMappers.LookupMappers.Map_ClassDTO_ClassVM(x)).ToList();

                var categories = await sqlDatabase.Table<AMEntities.CategoryDTO>().ToListAsync();
                offlineLookup.Categories = categories.Select(x => AMMappers.LookupMappers.Map_CategoryDTO_CategoryVM(x)).ToList();


                var meterTypes = await sqlDatabase.Table<AMEntities.MeterTypeDTO>().ToListAsync();
                offlineLookup.MeterTypes = meterTypes.Select(x => AMMappers.LookupMappers.Map_MeterTypeDTO_MeterTypeVM(x)).ToList();

                //logged in employee
                var loggedInEmployee = (await sqlDatabase.Table<AMEntities.LoggedInEmployeeDTO>().ToListAsync())
                    .Select(x => AMMappers.LookupMappers.Logged_In_EmployeeDTO_Logged_In_EmployeeVM(x)).ToList();
                // Only the first row returned is kept. With several rows the rest are ignored, and
                // with no rows LoggedInEmployee is left unassigned, so callers must allow for it
                // being empty.
                if (loggedInEmployee != null && loggedInEmployee.Count > 0)
                {
                    offlineLookup.LoggedInEmployee = loggedInEmployee[0];
                }

                //company options
                var options2 = await sqlDatabase.Table<AMEntities.CompanyOptionDTO>().ToListAsync();
                // The default string comparer is ordinal and case-sensitive, so keys that differ
                // only in letter case are stored as separate entries.
                Dictionary<string, string> companyOptions = new Dictionary<string, string>();
                foreach (AMEntities.CompanyOptionDTO option in options2)
                {
                    // Dictionary.Add throws on a duplicate key or a null key. That ends the whole
                    // method through the rethrow below, so one repeated key in the company options
                    // table makes the entire offline load fail.
                    companyOptions.Add(option.Key, option.Value);
                }
                // The dictionary is assigned only after every row has been added, so the bundle
                // never holds a half-built set of company options.
                offlineLookup.CompanyOptions = companyOptions;

                // Reaching this point means every table was read and mapped without error; the
                // caller gets the complete bundle.
                return offlineLookup;
            }
            catch (Exception)
            {
                // A bare throw passes the original exception on with its stack trace intact. The
                // caller gets the exception and no partly filled bundle, whether the failure came
                // from a table read, a mapper or the dictionary.
                throw;
            }
        }
    }
}
