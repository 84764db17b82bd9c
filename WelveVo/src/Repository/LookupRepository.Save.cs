/*
 * Writes a downloaded set of master lookup data to the local SQLite database, and writes the
 * permission map to device preferences. SaveLookups turns each view-model collection into DTO rows
 * through LookupMappers and passes them, one awaited call after another, to small helpers that
 * insert the rows into each entity's table. Company and map options drop and recreate their tables
 * before inserting. Custom fields, their options and employee roles go through ReplaceAll, which
 * keeps the table but deletes its rows first. Permissions are not stored in SQLite; they are kept
 * as one JSON string in Xamarin.Essentials Preferences.
 */
using WelveVo.Common;
using WelveVo.Constants;
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Each save is awaited before the next starts, so if one throws, the tables written before
        /// it keep their new rows and every later list is not written at all. Only MasterAddresses
        /// and LoggedInEmployee are checked for null here, and SavePermissions checks its own
        /// input. Every other collection must be non-null, because calling Select on null throws.
        /// The six status and option lists all go through SaveOptions, so they end up together in
        /// the single OptionDTO table.
        /// </summary>
        public async Task SaveLookups(MasterLookupVM lookups)
        {
            //save to sqlite database
            try
            {
                //save Causes
                await SaveCauses(lookups.Causes.Select(c => LookupMappers.Map_CauseVM_CauseDTO(c)));
                //save Crews
                await SaveCrews(lookups.Crews.Select(c => LookupMappers.Map_CrewVM_CrewDTO(c)));
                //save Department
                await SaveDepartments(lookups.Departments.Select(d => LookupMappers.Map_DepartmentVM_DepartmentDTO(d)));
                //save Employee
                await SaveEmployees(lookups.Employees.Select(e => LookupMappers.Map_EmployeeVM_EmployeeDTO(e)));
                //save Equipment
                await SaveEquipments(lookups.Equipments.Select(e => LookupMappers.Map_EquipmentVM_EquipmentDTO(e)));
                //save Tasks
                await SaveTasks(lookups.Tasks.Select(t => LookupMappers.Map_TaskVM_TaskDTO(t)));
                //save Work Order Types
                await SaveWOTypes(lookups.WOTypes.Select(w => LookupMappers.Map_WorkOrderTypeVM_WorkOrderTypeDTO(w)));
                //save Classes
                await SaveClasses(lookups.Classes.Select(c => LookupMappers.Map_ClassVM_ClassDTO(c)));
                //save Category
                await SaveCategories(lookups.Categories.Select(c => LookupMappers.Map_CategoryVM_CategoryDTO(c)));
                //Save Resolution
                await SaveResolutions(lookups.Resolutions.Select(r => LookupMappers.Map_ResolutionVM_ResolutionDTO(r)));
                //Save Meter Type
                await SaveMeterTypes(lookups.MeterTypes.Select(m => LookupMappers.Map_MeterTypeVM_MeterTypeDTO(m)));
                //Save Project
                await SaveProjects(lookups.Projects.Select(p => LookupMappers.Map_ProjectVM_ProjectDTO(p)));
                //Save Service Request Type 
                await SaveSRTypes(lookups.SRTypes.Select(t => LookupMappers.Map_ServiceRequestTypeVM_ServiceRequestTypeDTO(t)));
                //Save PI Classes
                await SavePIClasses(lookups.PIClasses.Select(p => LookupMappers.Map_PIClassVM_PIClassDTO(p)));
                //Save Inspection Types
                await SaveInspectionTypes(lookups.InspectionTypes.Select(i => LookupMappers.Map_InspectionTypeVM_InspectionTypeDTO(i)));
                //Save Assesment Types
                await SaveAssesmentTypes(lookups.AssesmentTypes.Select(a => LookupMappers.Map_AssesmentTypeVM_AssesmentTypeDTO(a)));
                //Save Warehouses
                await SaveWarehouses(lookups.Warehouses.Select(w => LookupMappers.Map_WarehouseVM_WarehouseDTO(w)));
                //Save PI Locations
                await SavePILocation(lookups.PILocations.Select(v => LookupMappers.Map_PILocationVM_PILocationDTO(v)));
                //save UOM Convert List
                await SaveUOMConvert(lookups.UOMConvertList.Select(p => LookupMappers.Map_UOMConvertVM_UOMConvertDTO(p)));
                //save Inspection status
                await SaveOptions(lookups.InspectionStatus.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save SR status
                await SaveOptions(lookups.SRStatus.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save WO status
                await SaveOptions(lookups.WOStatus.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save Customer Address Type
                await SaveOptions(lookups.CustomerAddressType.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save BILevel
                await SaveOptions(lookups.BILevel.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save Safety Impact
                await SaveOptions(lookups.SafetyImpact.Select(o => LookupMappers.Map_OptionVM_OptionDTO(o)));
                //save Vendors
                await SaveVendors(lookups.Vendors.Select(v => LookupMappers.Map_VendorContractorVM_VendorDTO(v)));
                //save Entity Captions
                await SaveEntityCaptions(lookups.EntityCaptions.Select(v => LookupMappers.Map_EntityCaptionVM_EntityCaptionDTO(v)));
                //save Search Filter Options
                await SaveFilterOptions(lookups.SearchFilterOptions.Select(v => LookupMappers.Map_FilterOptionVM_FilterOptionDTO(v)));
                //save ClassAttributes
                await SaveClassAttributes(lookups.ClassAttributes.Select(c => LookupMappers.Map_ClassAttributeZoneVM_ClassAttributeDTO(c)));
                //save Pay Types
                await SavePayTypes(lookups.PayTypes.Select(p => LookupMappers.Map_PayTypeMasterVM_PayTypeMasterDTO(p)));
                //save QuarevikObjects
                await SaveObjects(lookups.QuarevikObjects.Select(p => LookupMappers.Map_ObjectVM_ObjectDTO(p)));
                //save ShapeFiles
                await SaveShapeFiles(lookups.ShapeFiles.Select(p => LookupMappers.Map_ShapeFileVM_ShapeFileDTO(p)));
                //save ViewCaptions
                await SaveViewCaptions(lookups.ViewCaptions.Select(p => LookupMappers.Map_ViewCaptionVM_ViewCaptionDTO(p)));
                //Save MasterAddresses
                await SaveMasterAddresses(lookups.MasterAddresses != null ? lookups.MasterAddresses.Select(p => LookupMappers.Map_MasterAddressVM_MasterAddressDTO(p)) : new List<MasterAddressDTO>());
                //Save Crafts
                await SaveCrafts(lookups.Crafts.Select(t => LookupMappers.Map_CraftVM_CraftDTO(t)));
                //Save Task Type
                await SaveTaskTypes(lookups.TaskTypes.Select(t => LookupMappers.Map_TaskTypeVM_TaskTypeDTO(t)));
                //Save WO Trips
                await SaveWorkOrderTrips(lookups.WOTrips.Select(t => LookupMappers.Map_TripVM_WorkOrderTripDTO(t)));
                //Save Resource Roles
                await SaveResourceRoles(lookups.ResourceRoles.Select(t => LookupMappers.Map_ResourceRoleVM_ResourceRoleDTO(t)));
                //Save Logged In Employee
                List<LoggedInEmployeeDTO> loggedInEmployees = lookups.LoggedInEmployee != null ? new List<LoggedInEmployeeDTO>() { LookupMappers.Logged_In_EmployeeVM_Logged_In_EmployeeDTO(lookups.LoggedInEmployee) } : new List<LoggedInEmployeeDTO>();
                // The list holds one row when a logged-in employee came with the lookups and is
                // empty otherwise. An empty list makes InsertAllAsync insert nothing. That leaves
                // the table without a row instead of failing on a null.
                await SaveLoggedInEmployee(loggedInEmployees);
                //Save Map Options
                await SaveMapOptions(LookupMappers.Map_MapOptionVM_MapOptionDTO(lookups.MapOptions));
                //Save Layers
                await SaveLayers(lookups.Layers.Select(t => LookupMappers.Map_ShapeFileVM_LayersDTO(t)));
                // Save SR Priorities
                await SaveSRPriorities(lookups.SRPriority.Select(t => LookupMappers.Map_SRPriorityVM_SRPriorityDTO(t)));
                // Save WO Priorities
                await SaveWOPriorities(lookups.WOPriority.Select(t => LookupMappers.Map_WOPriorityVM_WOPriorityDTO(t)));
                //Save Non Stock Parts
                await SaveNonStockParts(lookups.NSParts.Select(t => LookupMappers.Map_NonStockPartVM_NonStockPartDTO(t)));
                //Save Permissions
                SavePermissions(lookups.Permissions);
            }
            catch (Exception)
            {
                // A bare throw passes the exception on with its original stack trace. The
                // try/catch adds no handling of its own, and the same holds for the other catch
                // blocks in this class.
                throw;
            }
        }

        /// <summary>
        /// Dropping and recreating the table removes both the old rows and any old column layout.
        /// After this, the table holds exactly the pairs in the dictionary passed in. An empty
        /// dictionary leaves a fresh empty table.
        /// </summary>
        public async Task SaveCompanyOptions(Dictionary<string, string> companyOptions)
        {
            //save to sqlite database
            try
            {
                //drop table
                await sqlDatabase.DropTableAsync<CompanyOptionDTO>();
                //create tables if it doesn't exist
                await sqlDatabase.CreateTableAsync<CompanyOptionDTO>();
                List<CompanyOptionDTO> newOptions = new List<CompanyOptionDTO>();
                // Each key/value pair becomes one row. For example, a dictionary with two entries,
                // "A"→"1" and "B"→"2", produces two CompanyOptionDTO rows.
                foreach (var op in companyOptions)
                {
                    newOptions.Add(new CompanyOptionDTO { Key = op.Key, Value = op.Value });
                }
                // In sqlite-net, InsertAllAsync runs inside a transaction by default. So either
                // all the option rows are inserted or none are, but the drop and create above have
                // already happened by then.
                await sqlDatabase.InsertAllAsync(newOptions);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The table is dropped and rebuilt on every call, so after a successful insert it holds
        /// only this single map option row. SaveLookups calls this method in the middle of its
        /// sequence, so it also resets the table during a full lookup save.
        /// </summary>
        public async Task SaveMapOptions(MapOptionDTO mapOption)
        {
            //save to sqlite database
            try
            {
                //drop table
                await sqlDatabase.DropTableAsync<MapOptionDTO>();
                //create tables if it doesn't exist
                await sqlDatabase.CreateTableAsync<MapOptionDTO>();
                await sqlDatabase.InsertAsync(mapOption);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method is synchronous, which is why SaveLookups calls it without await as its last
        /// step. A null or empty dictionary skips the whole block, so the permissions stored by an
        /// earlier save stay in place. The outer key maps to an inner map of names to flags. For
        /// example, {"WO": {"Edit": true}} is stored as that same nested JSON object.
        /// </summary>
        public void SavePermissions(IDictionary<string, Dictionary<string, bool>> permissions)
        {
            try
            {
                if (permissions != null && permissions.Count > 0)
                {
                    if (!String.IsNullOrEmpty(Preferences.Get("Permissions", String.Empty)))
                    {
                        Preferences.Set("Permissions", String.Empty);
                    }
                    // Indented formatting only adds whitespace. Deserializing the stored string
                    // into the same dictionary type gives back the same nested keys and boolean
                    // values.
                    var jsonString = JsonConvert.SerializeObject(permissions, Formatting.Indented);
                    Preferences.Set("Permissions", jsonString);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method adds rows to whatever the table already holds. When the lookups carry no
        /// master addresses, SaveLookups passes an empty list, so nothing is inserted.
        /// </summary>
        private async Task SaveMasterAddresses(IEnumerable<MasterAddressDTO> masterAddresses)
        {
            //save to sqlite database
            try
            {
                sqlDatabase.Table<MasterAddressDTO>();
                // The mapped sequence is enumerated here, as the rows are inserted, so any error
                // thrown by the mapper surfaces at this call.
                await sqlDatabase.InsertAllAsync(masterAddresses);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike ReplaceAll, this public method does not clear the table. Calling it outside the
        /// full lookup save adds the given rows to those already stored.
        /// </summary>
        public async Task SaveShapeFiles(IEnumerable<ShapeFileDTO> shapeFiles)
        {
            //save to sqlite database
            try
            {
                sqlDatabase.Table<ShapeFileDTO>();
                await sqlDatabase.InsertAllAsync(shapeFiles);
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Each lookup list is inserted into its table, which InitTables has just rebuilt empty.
        private Task SaveCauses(IEnumerable<CauseDTO> causes) => sqlDatabase.InsertAllAsync(causes);
        /// <summary>
        /// Like the causes helper above it, each of these one-line helpers returns the insert task
        /// directly without awaiting it. The caller in SaveLookups awaits it, so the order of the
        /// saves is kept.
        /// </summary>
        private Task SaveCrews(IEnumerable<CrewDTO> crews) => sqlDatabase.InsertAllAsync(crews);
        private Task SaveDepartments(IEnumerable<DepartmentDTO> departments) => sqlDatabase.InsertAllAsync(departments);
        private Task SaveEmployees(IEnumerable<EmployeeDTO> employees) => sqlDatabase.InsertAllAsync(employees);
        private Task SaveEquipments(IEnumerable<EquipmentDTO> equipments) => sqlDatabase.InsertAllAsync(equipments);
        private Task SaveTasks(IEnumerable<TaskDTO> tasks) => sqlDatabase.InsertAllAsync(tasks);
        private Task SaveWOTypes(IEnumerable<WorkOrderTypeDTO> woTypes) => sqlDatabase.InsertAllAsync(woTypes);
        private Task SaveClasses(IEnumerable<ClassDTO> classes) => sqlDatabase.InsertAllAsync(classes);
        private Task SaveCategories(IEnumerable<CategoryDTO> categories) => sqlDatabase.InsertAllAsync(categories);
        private Task SaveResolutions(IEnumerable<ResolutionDTO> resolutions) => sqlDatabase.InsertAllAsync(resolutions);
        private Task SaveMeterTypes(IEnumerable<MeterTypeDTO> meterTypes) => sqlDatabase.InsertAllAsync(meterTypes);
        private Task SaveProjects(IEnumerable<ProjectDTO> projects) => sqlDatabase.InsertAllAsync(projects);
        private Task SaveSRTypes(IEnumerable<ServiceRequestTypeDTO> srTypes) => sqlDatabase.InsertAllAsync(srTypes);
        private Task SavePIClasses(IEnumerable<PIClassDTO> piClasses) => sqlDatabase.InsertAllAsync(piClasses);
        private Task SaveInspectionTypes(IEnumerable<InspectionTypeDTO> inspectionTypes) => sqlDatabase.InsertAllAsync(inspectionTypes);
        private Task SaveAssesmentTypes(IEnumerable<AssesmentTypeDTO> assesmentTypes) => sqlDatabase.InsertAllAsync(assesmentTypes);
        private Task SaveWarehouses(IEnumerable<WarehouseDTO> warehouses) => sqlDatabase.InsertAllAsync(warehouses);
        private Task SavePILocation(IEnumerable<PILocationDTO> piLocations) => sqlDatabase.InsertAllAsync(piLocations);
        private Task SaveUOMConvert(IEnumerable<UOMConvertDTO> uomConverts) => sqlDatabase.InsertAllAsync(uomConverts);
        /// <summary>
        /// The inspection, service request and work order statuses, the customer address types, the
        /// BI levels and the safety impact options all share this one helper and this one table.
        /// Rows from all six lists are appended together.
        /// </summary>
        private Task SaveOptions(IEnumerable<OptionDTO> options) => sqlDatabase.InsertAllAsync(options);
        private Task SaveVendors(IEnumerable<VendorDTO> vendors) => sqlDatabase.InsertAllAsync(vendors);
        private Task SaveEntityCaptions(IEnumerable<EntityCaptionDTO> entityCaptions) => sqlDatabase.InsertAllAsync(entityCaptions);
        private Task SaveFilterOptions(IEnumerable<FilterOptionDTO> filterOptions) => sqlDatabase.InsertAllAsync(filterOptions);
        private Task SaveClassAttributes(IEnumerable<ClassAttributeDTO> classAttributes) => sqlDatabase.InsertAllAsync(classAttributes);
        private Task SavePayTypes(IEnumerable<PayTypeMasterDTO> payTypes) => sqlDatabase.InsertAllAsync(payTypes);
        private Task SaveObjects(IEnumerable<ObjectDTO> objects) => sqlDatabase.InsertAllAsync(objects);
        private Task SaveViewCaptions(IEnumerable<ViewCaptionDTO> viewCaptions) => sqlDatabase.InsertAllAsync(viewCaptions);
        private Task SaveCrafts(IEnumerable<CraftDTO> crafts) => sqlDatabase.InsertAllAsync(crafts);
        private Task SaveTaskTypes(IEnumerable<TaskTypeDTO> taskTypes) => sqlDatabase.InsertAllAsync(taskTypes);
        private Task SaveWorkOrderTrips(IEnumerable<WorkOrderTripDTO> trips) => sqlDatabase.InsertAllAsync(trips);
        private Task SaveResourceRoles(IEnumerable<ResourceRoleDTO> resourceRoles) => sqlDatabase.InsertAllAsync(resourceRoles);
        /// <summary>
        /// SaveLookups passes either zero rows or one row here. After a full save, the table holds
        /// at most the one logged-in employee.
        /// </summary>
        private Task SaveLoggedInEmployee(IEnumerable<LoggedInEmployeeDTO> employees) => sqlDatabase.InsertAllAsync(employees);
        /// <summary>
        /// Layers are built from the same kind of shape file view model as ShapeFiles, but through
        /// a different mapper. They are stored in their own LayersDTO table.
        /// </summary>
        private Task SaveLayers(IEnumerable<LayersDTO> layers) => sqlDatabase.InsertAllAsync(layers);
        private Task SaveSRPriorities(IEnumerable<SRPriorityDTO> priorities) => sqlDatabase.InsertAllAsync(priorities);
        private Task SaveWOPriorities(IEnumerable<WOPriorityDTO> priorities) => sqlDatabase.InsertAllAsync(priorities);
        private Task SaveNonStockParts(IEnumerable<NonStockPartDTO> parts) => sqlDatabase.InsertAllAsync(parts);

        /// <summary>
        /// These three public methods replace the rows already in their tables instead of appending
        /// to them. So calling one of them again does not leave the earlier rows behind.
        /// </summary>
        public Task SaveCustomFields(IEnumerable<CustomFieldDTO> customFields) => ReplaceAll(customFields);
        public Task SaveCustomFieldOptions(IEnumerable<CustomFieldOptionDTO> options) => ReplaceAll(options);
        public Task SaveEmployeeRoles(IEnumerable<EmployeeRoleDTO> employeeRoles) => ReplaceAll(employeeRoles);

        /// <summary>
        /// Loads a table apart from the lookup sync: the rows stored before are replaced.
        /// </summary>
        private async Task ReplaceAll<T>(IEnumerable<T> rows) where T : new()
        {
            // Creating the table first means the delete below works even on a database where this
            // table has never existed. In sqlite-net, CreateTableAsync also adds any columns that
            // the type has and the existing table lacks.
            await sqlDatabase.CreateTableAsync<T>();
            // The delete keeps the table's schema, unlike the drop used for company and map
            // options. If the insert below throws, the table stays empty, because this delete has
            // already run.
            await sqlDatabase.DeleteAllAsync<T>();
            // An empty sequence leaves the table empty. For example, passing three custom fields
            // after five were stored leaves exactly those three.
            await sqlDatabase.InsertAllAsync(rows);
        }
    }
}
