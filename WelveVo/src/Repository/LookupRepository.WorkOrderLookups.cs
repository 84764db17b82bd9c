/*
 * Reads the lookup lists used by work order screens from the local SQL store through sqlDatabase
 * and turns the rows into view models, mostly LookupVM, through LookupMappers or JSON-style
 * deserialization. Most methods scope their query to the domain returned by GetDomain, then map
 * each row and sometimes sort by display text or sort order. Department-based lookups for crafts
 * and resolutions use the given department ids when some are supplied, and otherwise fall back to
 * the whole current domain. The class hierarchy method pairs a recursive SQL query with an
 * in-memory walk up the parent chain. Exceptions are rethrown unchanged to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.EmployeeTimeCard;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        #region Class Heirarchy

        /// <summary>
        /// Method to Get Class Service Tree till root passing class Id.
        /// </summary>
        /// <param name="classId">Id of the class service has to fetch for</param>
        /// <returns></returns>
        public async Task<List<int>> GetClassParentHierarchyTree(int classId)
        {
            try
            {
                // Filled with the requested class id first and then its ancestors, child to root;
                // it stays empty when the class row is not found.
                List<int> classHierarchy = new List<int>();
                //For querying the ast class records
                string sqlQuery = @" WITH ClassHierarchy (ClassID,  ParentClassID,ShowParentUDF) AS
                                         (
                                            SELECT
                                            ClassID,
                                            ParentClassID,
                                            ShowParentUDF
                                            FROM ClassDTO
                                            WHERE ClassID =" + classId.ToString();

                // The recursive member joins each found row's ParentClassID to a class's ClassID,
                // so the query returns the requested class plus its whole ancestor chain up to the
                // root, whatever ShowParentUDF holds; that flag is applied only by the loop below.
                sqlQuery += @" UNION ALL

                                            SELECT
                                            e.ClassID,
                                            e.ParentClassID,
                                            e.ShowParentUDF
                                            FROM ClassDTO e
                                            INNER JOIN ClassHierarchy eh ON
										   eh.ParentClassID= e.ClassID
										 )
                                          SELECT ClassID,ShowParentUDF,ParentClassID FROM ClassHierarchy ";
                List<ClassDTO> result = await sqlDatabase.QueryAsync<ClassDTO>(sqlQuery);
                // The walk starts from the requested class itself, because the CTE rows come back
                // in no order the code relies on.
                ClassDTO lastClass = result.FirstOrDefault(x => x.ClassID == classId);
                if (lastClass != null)
                {
                    classHierarchy.Add(lastClass.ClassID);
                    // Climbs only while the current class has ShowParentUDF set to true and a
                    // parent id. Example: class 12 (flag true, parent 7), class 7 (flag false,
                    // parent 3), class 3 (root) gives [12, 7]: 7 is added from 12, then 7's false
                    // flag stops the walk, so 3 is not added.
                    while (lastClass.ShowParentUDF.HasValue && lastClass.ShowParentUDF.Value && lastClass.ParentClassID.HasValue)
                    {
                        int parentId = (int)lastClass.ParentClassID;
                        // Each parent is looked up in the already-fetched rows, so no further
                        // queries are issued while walking.
                        lastClass = result.FirstOrDefault(x => x.ClassID == parentId);
                        classHierarchy.Add(lastClass.ClassID);
                    }
                }

                return classHierarchy;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Method to Get Pay Types from attribute supplied.
        /// </summary>
        /// <param name="type">Type of the Pay Types to be taken</param>
        /// <returns></returns>
        public async Task<IList<PayTypeMasterVM>> GetPayTypes(string type)
        {
            try
            {
                int domainID = GetDomain();
                // Takes the pay types of the given module for the current domain plus rows whose
                // DomainID is null, which are shared by every domain.
                var payTypeMasterDTOs = await sqlDatabase.Table<PayTypeMasterDTO>().Where(p => p.PayTypeModule == type && (p.DomainID == domainID || p.DomainID == null)).ToListAsync();
                List<PayTypeMasterVM> payTypeMasterVMs = new List<PayTypeMasterVM>();
                if (payTypeMasterDTOs.Any())
                {
                    payTypeMasterDTOs.ForEach(p =>
                    {
                        // Each row keeps its full pay type as serialized text in PayTypeMaster, so
                        // the view model is built by deserializing that text rather than by
                        // mapping columns.
                        payTypeMasterVMs.Add(SerializationHelper.Deserialize<PayTypeMasterVM>(p.PayTypeMaster));
                    });
                }
                // Sorting uses SortOrder from the deserialized objects, not the row column.
                return payTypeMasterVMs.OrderBy(t => t.SortOrder).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<IList<LookupVM>> GetPayTypeLookupVM(string type)
        {
            try
            {
                int domainID = GetDomain();
                var payTypeMasterDTOs = await sqlDatabase.Table<PayTypeMasterDTO>().Where(p => p.PayTypeModule == type && (p.DomainID == domainID || p.DomainID == null)).ToListAsync();
                // Uses the same filter as GetPayTypes, but sorts on the row's SortOrder column and
                // maps each row straight to a LookupVM without deserializing.
                return payTypeMasterDTOs.OrderBy(t => t.SortOrder).ToList().Select(LookupMappers.Map_PayTypeMasterDTO_LookupVM).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Get Inspection Types.
        /// </summary>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetInspectionTypes()
        {
            try
            {
                int domainID = GetDomain();
                // Only rows of the current domain are taken; unlike pay types, rows with a null
                // DomainID are not included. The list keeps query order.
                var inspectionTypes = await sqlDatabase.Table<InspectionTypeDTO>().Where(p => p.DomainID == domainID).ToListAsync();
                List<LookupVM> inspectionTypeVM = new List<LookupVM>();
                foreach (InspectionTypeDTO inspectionTypeDTO in inspectionTypes)
                {
                    inspectionTypeVM.Add(LookupMappers.Map_InspectionTypeDTO_LookupVM(inspectionTypeDTO));
                }
                return inspectionTypeVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Get Projects.
        /// </summary>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetProjects()
        {
            try
            {
                int domainID = GetDomain();
                var projects = await sqlDatabase.Table<ProjectDTO>().Where(p => p.DomainID == domainID).ToListAsync();
                List<LookupVM> projectVM = new List<LookupVM>();
                foreach (ProjectDTO projectDTO in projects)
                {
                    projectVM.Add(LookupMappers.Map_ProjectDTO_LookupVM(projectDTO));
                }
                // Projects are returned sorted by their display text.
                return projectVM.OrderBy(p => p.Text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Get Crafts
        /// </summary>
        /// <param name="dept">House Break Down Dept Id for fetching crafts.</param>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetCrafts(List<int?> dept = null)
        {
            IList<LookupVM> crafts = new List<LookupVM>();
            // With one or more department ids, crafts come from each department's craft links;
            // with null or an empty list, every craft of the current domain is returned.
            if (dept != null && dept.Any())
            {
                foreach (int deptId in dept)
                {
                    // Only the first department row with this id is used, and it counts only when
                    // its CraftID is set; the crafts listed still come from the DepartmentCraftDTO
                    // links, not from that CraftID.
                    List<DepartmentDTO> departments = await sqlDatabase.Table<DepartmentDTO>().Where(d => d.DepartmentID == deptId).ToListAsync();
                    DepartmentDTO department = departments.FirstOrDefault();
                    if (department != null && department.CraftID != null)
                    {
                        List<DepartmentCraftDTO> deptCrafts = await sqlDatabase.Table<DepartmentCraftDTO>().Where(d => d.DepartmentID == deptId).ToListAsync();
                        // The whole craft table is loaded once per department and then filtered in
                        // memory for each link.
                        List<RAMCraftDTO> ramCrafts = await sqlDatabase.Table<RAMCraftDTO>().ToListAsync();
                        foreach (DepartmentCraftDTO dbDeptCraft in deptCrafts)
                        {
                            // Crafts are matched on the link's CraftID and the link's own
                            // DomainID, not on the current domain.
                            int deptDomainID = (int)dbDeptCraft.DomainID;
                            List<RAMCraftDTO> dbCraft = ramCrafts.Where(c => c.CraftID == dbDeptCraft.CraftID && c.DomainID == deptDomainID).ToList();
                            foreach (RAMCraftDTO dbCraftRecord in dbCraft)
                            {
                                LookupVM craft = LookupMappers.Map_RAMCraftDTO_LookupVM(dbCraftRecord);
                                // Repeated department ids, or a craft linked to several
                                // departments, add the same craft more than once; nothing removes
                                // duplicates.
                                crafts.Add(craft);
                            }
                        }
                    }
                }
            }
            else
            {
                int craftdomainID = GetDomain();
                List<RAMCraftDTO> dbCrafts = await sqlDatabase.Table<RAMCraftDTO>().Where(c => c.DomainID == craftdomainID).ToListAsync();
                foreach (RAMCraftDTO craft in dbCrafts)
                {
                    LookupVM lookupVM = LookupMappers.Map_RAMCraftDTO_LookupVM(craft);
                    crafts.Add(lookupVM);
                }
            }

            if (crafts != null)
            {
                // Both branches end sorted by display text.
                crafts = crafts.OrderBy(c => c.Text).ToList();
            }
            return crafts;
        }

        /// <summary>
        /// Method to Get only those crafts which are referenced in WorkOrder
        /// </summary>
        /// <param name="deptIds"></param>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetWOCraftsFilter(List<int?> deptIds = null)
        {
            // With the default null every department referenced by an operation is used;
            // otherwise only the given departments.
            var woQuery = sqlDatabase.Table<WorkOrderOperationDTO>().Where(l => l.WODept != null);
            // A non-null deptIds narrows to those departments; an empty non-null list therefore
            // matches no operations and yields no crafts, unlike GetCrafts, which falls back to
            // the domain.
            if (deptIds != null)
            {
                woQuery = woQuery.Where(l => deptIds.Contains(l.WODept));
            }
            // Operations are not filtered by domain, so departments come from every stored work
            // order operation.
            List<WorkOrderOperationDTO> woDepartment = await woQuery.ToListAsync();
            List<LookupVM> crafts = new List<LookupVM>();
            // Distinct makes each department be processed once, even when many operations share
            // it.
            foreach (int deptId in woDepartment.Select(w => w.WODept).Distinct())
            {
                DepartmentDTO department = await sqlDatabase.Table<DepartmentDTO>().Where(d => d.DepartmentID == deptId).FirstOrDefaultAsync();
                if (department != null && department.CraftID != null)
                {
                    List<DepartmentCraftDTO> deptCrafts = await sqlDatabase.Table<DepartmentCraftDTO>().Where(d => d.DepartmentID == deptId).ToListAsync();
                    foreach (DepartmentCraftDTO dbDeptCraft in deptCrafts)
                    {
                        int deptDomainID = (int)dbDeptCraft.DomainID;
                        // Unlike GetCrafts, the craft table is queried once for each
                        // department-craft link instead of loaded once and filtered.
                        List<RAMCraftDTO> dbCraft = await sqlDatabase.Table<RAMCraftDTO>().Where(c => c.CraftID == dbDeptCraft.CraftID && c.DomainID == deptDomainID).ToListAsync();
                        foreach (RAMCraftDTO dbCraftRecord in dbCraft)
                        {
                            LookupVM craft = LookupMappers.Map_RAMCraftDTO_LookupVM(dbCraftRecord);
                            crafts.Add(craft);
                        }
                    }
                }
            }
            // The result is not sorted, and a craft linked to several departments appears once for
            // each.
            return crafts;
        }

        public async Task<IList<LookupVM>> GetWOLocations()
        {
            int domainID = GetDomain();
            // Work orders of the current domain with a null or empty Location are skipped.
            List<WorkOrderDTO> locations = await sqlDatabase.Table<WorkOrderDTO>().Where(d => d.DomainID == domainID && d.Location != null && d.Location != string.Empty).ToListAsync();
            List<LookupVM> LocationsVM = new List<LookupVM>();
            // Grouping by Location keeps the first work order for each distinct location, so the
            // mapper sees one row per location. Example: three orders at "A" and one at "B" give
            // two lookups.
            foreach (WorkOrderDTO dtoLocation in locations.GroupBy(x => x.Location).Select(y => y.FirstOrDefault()).ToList())
            {
                LocationsVM.Add(LookupMappers.Map_WorkOrderDTO_LookupVM(dtoLocation));
            }
            return LocationsVM.ToList();
        }
        public async Task<List<LookupVM>> GetWorkOrderTrips(int woID)
        {
            try
            {
                // Trips are read for the single work order given by woID and kept in query order.
                var trips = await sqlDatabase.Table<WorkOrderTripDTO>().Where(d => d.WOID == woID).ToListAsync();
                return trips.Select(LookupMappers.Map_WorkOrderTripDTO_LookupVM).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #region ROLES
        /// <summary>
        /// Method to Get Resource Roles.
        /// </summary>
        /// <param name="resource">Type of Resource</param>
        /// <returns></returns>
        public async Task<TreeVM> GetResourceRoles(string resource)
        {
            try
            {
                int domainID = GetDomain();
                TreeVM tree = new TreeVM();
                // Contractor and Equipment add at most one node. Labor adds one node per matching
                // employee that resolves to a role, and any other resource string returns an empty
                // tree.
                switch (resource)
                {
                    case "Contractor":
                        // Takes the first contractor line from the whole resource table, not from
                        // a given work order, then follows it to its vendor and that vendor's
                        // resource role.
                        WorkOrderResourceDTO workOrderContractor = await sqlDatabase.Table<WorkOrderResourceDTO>().Where(o => o.LineType == "Contractor").FirstOrDefaultAsync();
                        if (workOrderContractor != null)
                        {
                            VendorDTO vendor = await sqlDatabase.Table<VendorDTO>().Where(v => v.VendorID == workOrderContractor.VendorID).FirstOrDefaultAsync();
                            if (vendor != null)
                            {
                                ResourceRoleDTO resourceRole = await sqlDatabase.Table<ResourceRoleDTO>().Where(v => v.ResourceRoleID == vendor.ResourceRoleID).FirstOrDefaultAsync();
                                if (resourceRole != null)
                                {
                                    tree.Node.Add(new NodeVM() { Id = resourceRole.ResourceRoleID, Text = resourceRole.RoleName, ParentId = resourceRole.ParentRoleID });
                                }
                            }
                        }
                        break;

                    case "Equipment":
                        // Same chain as the contractor case: first equipment line, then its
                        // equipment, then that equipment's resource role.
                        WorkOrderResourceDTO workOrderEquipment = await sqlDatabase.Table<WorkOrderResourceDTO>().Where(o => o.LineType == "Equipment").FirstOrDefaultAsync();
                        if (workOrderEquipment != null)
                        {
                            EquipmentDTO equipment = await sqlDatabase.Table<EquipmentDTO>().Where(v => v.EquipmentID == workOrderEquipment.EquipmentID).FirstOrDefaultAsync();
                            if (equipment != null)
                            {
                                ResourceRoleDTO resourceRole = await sqlDatabase.Table<ResourceRoleDTO>().Where(v => v.ResourceRoleID == equipment.ResourceRoleID).FirstOrDefaultAsync();
                                if (resourceRole != null)
                                {
                                    tree.Node.Add(new NodeVM() { Id = resourceRole.ResourceRoleID, Text = resourceRole.RoleName, ParentId = resourceRole.ParentRoleID });
                                }
                            }
                        }
                        break;

                    case "Labor":
                        // Candidate employees are active, flagged as resources and currently in
                        // this domain; only the one named on the first labor line is used.
                        List<EmployeeDTO> employeesByDomain = await sqlDatabase.Table<EmployeeDTO>().Where(l => l.IsResource == true && l.CurrentDomainID == domainID && l.IsActive == true).ToListAsync();
                        WorkOrderResourceDTO workOrderLabor = await sqlDatabase.Table<WorkOrderResourceDTO>().Where(o => o.LineType == "Labor").FirstOrDefaultAsync();
                        if (workOrderLabor != null)
                        {
                            foreach (EmployeeDTO selectedEmployee in employeesByDomain.Where(p => p.EmployeeID == workOrderLabor.EmployeeID))
                            {
                                // Employees with no role id, or a role id of zero or less, are
                                // skipped.
                                if (selectedEmployee.EmployeeRoleID != null && selectedEmployee.EmployeeRoleID > 0)
                                {
                                    // The role row must match both the employee and the employee's
                                    // own EmployeeRoleID, so links to other roles are ignored.
                                    EmployeeRoleDTO employeeRole = await sqlDatabase.Table<EmployeeRoleDTO>().Where(v => v.EmployeeID == selectedEmployee.EmployeeID && v.EmployeeRoleID == selectedEmployee.EmployeeRoleID).FirstOrDefaultAsync();

                                    if (employeeRole != null)
                                    {
                                        if (employeeRole.ResourceRoleID != null && employeeRole.ResourceRoleID > 0)
                                        {
                                            int resourceRole = employeeRole.ResourceRoleID;
                                            // The employee role links to a ResourceRoleDTO, and
                                            // that role becomes the tree node with its parent role
                                            // as ParentId.
                                            ResourceRoleDTO role = await sqlDatabase.Table<ResourceRoleDTO>().Where(r => r.ResourceRoleID == resourceRole).FirstOrDefaultAsync();
                                            if (role != null)
                                            {
                                                tree.Node.Add(new NodeVM() { Id = role.ResourceRoleID, Text = role.RoleName, ParentId = role.ParentRoleID });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                return tree;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Method to Get Non Stock Part.
        /// </summary>
        /// <returns></returns>
        public async Task<List<NonStockPartVM>> GetNSParts()
        {
            try
            {
                GetDomain();
                // Every non-stock part is loaded; unlike the other lookups, there is no domain
                // filter.
                var nonStockParts = await sqlDatabase.Table<NonStockPartDTO>().Where(t => true).ToListAsync();
                return nonStockParts.Select(t => LookupMappers.Map_NonStockPartDTO_NonStockPartVM(t)).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Method to Get Resource Names.
        /// </summary>
        /// <param name="resourceType">Type of Resource</param>
        /// <param name="roleId">Role Id</param>
        /// <returns></returns>
        public async Task<List<LookupVM>> OL_GetResourceNames(string resourceType, int roleId)
        {
            try
            {
                int domainID = GetDomain();
                string precedence = string.Empty;
                switch (resourceType)
                {
                    case "Employee":
                    case "Labor":
                        // The LastNamePreceedsFirstName company option sets the name format. A
                        // value of exactly "True" gives "Smith, Ann"; any other value gives "Ann
                        // Smith".
                        var LastNamePrecede = await sqlDatabase.Table<CompanyOptionDTO>().Where(t => t.Key == "LastNamePreceedsFirstName").FirstOrDefaultAsync();
                        precedence = LastNamePrecede.Value;
                        List<LookupVM> employeesWithRole = new List<LookupVM>();
                        // All employee role rows are loaded once and checked in memory for each
                        // employee instead of queried per employee.
                        List<EmployeeRoleDTO> employeeRoles = await sqlDatabase.Table<EmployeeRoleDTO>().ToListAsync();
                        //Join employee table list by reference with domainId of Labor.
                        foreach (var employee in await sqlDatabase.Table<EmployeeDTO>().Where(l => l.IsResource == true && l.CurrentDomainID == domainID && l.IsActive == true).ToListAsync())
                        {
                            // An employee is listed when any of its role rows carries the
                            // requested resource role, so one match is enough even if it has other
                            // roles.
                            if (employeeRoles.Any(t => t.EmployeeID == employee.EmployeeID && t.ResourceRoleID == roleId))
                            {
                                employeesWithRole.Add(new LookupVM() { Id = employee.EmployeeID, Text = precedence.Equals("True") ? employee.LastName + ", " + employee.FirstName : employee.FirstName + " " + employee.LastName });
                            }
                        }
                        // Employee names are sorted after formatting, so the order follows the
                        // chosen last-first or first-last form.
                        return employeesWithRole.OrderBy(l => l.Text).ToList();

                    case "Equipment":
                        // Equipment is filtered to active rows in the current domain with the
                        // requested role, and sorted by name in the query.
                        List<EquipmentDTO> equipmentDTOs = await sqlDatabase.Table<EquipmentDTO>().Where(e => e.IsActive == true && e.DomainID == domainID && e.ResourceRoleID == roleId).OrderBy(c => c.EquipmentName).ToListAsync();
                        return equipmentDTOs.Select(LookupMappers.Map_EquipmentDTO_LookupVM).ToList();

                    case "Contractor":
                        // Only active vendors whose VendorType is "Contractor" in the current
                        // domain with the requested role are listed, sorted by vendor name.
                        List<VendorDTO> vendorDTOs = await sqlDatabase.Table<VendorDTO>().Where(c => c.IsActive == true && c.VendorType == "Contractor" && c.DomainID == domainID && c.ResourceRoleID == roleId).OrderBy(c => c.VendorName).ToListAsync();
                        return vendorDTOs.Select(LookupMappers.Map_VendorDTO_LookupVM).ToList();
                }
                // Any other resource type returns null, not an empty list, so callers must check
                // for null.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Method to Get resolutions by dept in plural method.
        /// </summary>
        /// <param name="dept">Department Id</param>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetResolutions(List<int?> dept = null)
        {
            // With department ids, the active resolutions of each department are added in turn,
            // with no domain filter and no sorting. Repeated ids repeat their resolutions.
            if (dept != null && dept.Any())
            {
                IList<LookupVM> deptResolutions = new List<LookupVM>();
                foreach (int deptId in dept)
                {
                    List<ResolutionDTO> selectedDepartmentResolution = await sqlDatabase.Table<ResolutionDTO>().Where(r => r.DepartmentID == deptId && r.IsActive == true).ToListAsync();
                    foreach (ResolutionDTO depresolution in selectedDepartmentResolution)
                    {
                        deptResolutions.Add(LookupMappers.Map_ResolutionDTO_LookupVM(depresolution));
                    }
                }
                return deptResolutions;
            }
            // With no department ids, all active resolutions of the current domain are returned
            // instead.
            int domainID = GetDomain();
            var resolutions = await sqlDatabase.Table<ResolutionDTO>().Where(r => r.IsActive == true && r.DomainID == domainID).ToListAsync();
            return resolutions.Select(LookupMappers.Map_ResolutionDTO_LookupVM).ToList();
        }
        /// <summary>
        ///  Method to Get resolution
        /// </summary>
        /// <param name="resolutionID">Resolution ID</param>
        /// <returns></returns>
        public async Task<LookupVM> GetResolution(int resolutionID)
        {
            try
            {
                var resolutions = await sqlDatabase.Table<ResolutionDTO>().Where(resolution => resolution.ResolutionID == resolutionID).ToListAsync();
                // Returns the first resolution with this id mapped to a lookup, or null when none
                // exists.
                if (resolutions.Any())
                {
                    return LookupMappers.Map_ResolutionDTO_LookupVM(resolutions.FirstOrDefault());
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Method to Get User Domains
        /// </summary>
        /// <returns></returns>
        public async Task<IList<LookupVM>> GetUserDomains()
        {
            try
            {
                // Every domain row in the local table is returned; this method applies no user or
                // current-domain filter.
                var domains = await sqlDatabase.Table<DomainDTO>().ToListAsync();
                return domains.Select(LookupMappers.Map_DomainsDTO_LookupVM).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
