/*
 * Reads lookup rows from the local SQLite tables through `sqlDatabase` and turns them into view
 * models for pickers and forms. The service request type, subtype and vehicle type lookups share
 * one department rule: with `isFilter` they take rows for the given departments plus rows with no
 * department; otherwise they take only the given departments' rows when a list is supplied, and
 * otherwise only rows with no department. Each lookup sorts the rows in memory and then maps them
 * one by one. Class attributes are collected across a class and its parent hierarchy. The last
 * method loads persisted data for a set of global domains under the open-requests cache key.
 */
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static WelveVo.Constants.AppConstants;
using static WelveVo.Mappers.LookupMappers;
using WelveVo.Helpers;
using WelveVo.Entities.MiddleLayerDTO;
using WelveVo.Common.Constants;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Example with dept = [3]: when `isFilter` is true, rows with DepartmentID 3 or null are
        /// returned; when false, only rows with DepartmentID 3. When dept is null and `isFilter` is
        /// false, only rows with a null DepartmentID are returned. A non-null empty list in the
        /// middle branch returns no rows, because Contains matches nothing.
        /// </summary>
        public async Task<IList<LookupVM>> GetLookup_ServiceRequestType(bool isFilter, List<int?> dept)
        {
            try
            {
                var list = new List<ServiceRequestTypeDTO>();
                if (isFilter)
                {
                    list = await sqlDatabase.Table<ServiceRequestTypeDTO>().Where(t => dept.Contains(t.DepartmentID) || t.DepartmentID == null).ToListAsync();
                }
                else if (dept != null)
                {
                    list = await sqlDatabase.Table<ServiceRequestTypeDTO>().Where(t => dept.Contains(t.DepartmentID)).ToListAsync();
                }
                else
                {
                    list = await sqlDatabase.Table<ServiceRequestTypeDTO>().Where(t => t.DepartmentID == null).ToListAsync();
                }
                // Sorting runs in memory after the query; OrderBy is stable, so rows with equal
                // SortOrder keep the order the query returned them in.
                list = list.OrderBy(t => t.SortOrder).ToList();
                var serviceRequestVMList = new List<LookupVM>();
                foreach (var item in list)
                {
                    serviceRequestVMList.Add(Map_ServiceRequestTypeDTO_LookupVM(item));
                }

                return serviceRequestVMList.ToList();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IList<LookupVM>> GetLookup_ServiceRequestSubType(bool isFilter, List<int?> dept)
        {
            try
            {
                var list = new List<ServiceRequestSubTypeDTO>();
                if (isFilter)
                {
                    list = await sqlDatabase.Table<ServiceRequestSubTypeDTO>()
                        .Where(t => dept.Contains(t.DepartmentID) || t.DepartmentID == null).ToListAsync();
                }
                else if (dept != null && dept.Any())
                {
                    list = await sqlDatabase.Table<ServiceRequestSubTypeDTO>()
                       .Where(t => dept.Contains(t.DepartmentID)).ToListAsync();
                }
                else
                {
                    list = await sqlDatabase.Table<ServiceRequestSubTypeDTO>()
                        .Where(t => t.DepartmentID == null).ToListAsync();
                }


                // A null SortOrder sorts as 0, so a null row and a 0 row tie and are then ordered
                // by Name; for example, "Leak" (null) comes before "Pothole" (0).
                list = list.OrderBy(t => t.SortOrder ?? 0).ThenBy(t => t.Name).ToList();

                var serviceRequestVMList = new List<LookupVM>();
                foreach (var item in list)
                {
                    serviceRequestVMList.Add(item.Map_ServiceRequestSubTypeDTO_LookupVM());
                }

                return serviceRequestVMList.ToList();
            }
            catch
            {
                throw;
            }
        }

        public async Task<IList<ClassAttributeZoneVM>> GetClassAttributeList(int classId)
        {
            try
            {
                // The hierarchy holds the class ID together with its ancestors' IDs; a null result
                // skips the query, and the method falls back to an empty list.
                var classHierarchy = await GetClassParentHierarchyTree(classId);

                if (classHierarchy != null)
                {
                    // Attributes from every level of the hierarchy are merged into one list
                    // ordered only by SortOrder, not by level.
                    var list = await sqlDatabase.Table<ClassAttributeDTO>().Where(c => classHierarchy.Contains(c.ClassID)).OrderBy(a => a.SortOrder).ToListAsync();

                    if (list != null)
                    {
                        List<ClassAttributeZoneVM> attributeList = new List<ClassAttributeZoneVM>();

                        // Each row stores its attribute as serialized text in ClassAttribute,
                        // which is deserialized into a fresh view model for every row.
                        list.ForEach(x => { attributeList.Add(x.ClassAttribute.Deserialize<ClassAttributeZoneVM>()); });

                        return attributeList;
                    }
                }
                return new List<ClassAttributeZoneVM>();

            }
            catch
            {
                throw;
            }
        }

        public async Task<IList<LookupVM>> GetLookup_DepartmentVehicleType(bool isFilter, List<int?> dept)
        {
            try
            {
                var list = new List<CraftDTO>();
                if (isFilter)
                {
                    // The same department rule as the service request type lookup applies here,
                    // including an empty list in the middle branch returning no rows.
                    list = await sqlDatabase.Table<CraftDTO>().Where(t => dept.Contains(t.DepartmentID) || t.DepartmentID == null).ToListAsync();
                }
                else if (dept != null)
                {
                    list = await sqlDatabase.Table<CraftDTO>().Where(t => dept.Contains(t.DepartmentID)).ToListAsync();
                }
                else
                {
                    list = await sqlDatabase.Table<CraftDTO>().Where(t => t.DepartmentID == null).ToListAsync();
                }
                // Ties in SortOrder are broken by CraftName so vehicle types keep a stable
                // alphabetical order.
                list = list.OrderBy(t => t.SortOrder).ThenBy(q => q.CraftName).ToList();
                var serviceRequestVMList = new List<LookupVM>();
                foreach (var item in list)
                {
                    serviceRequestVMList.Add(Map_CraftDTO_LookupVM(item));
                }

                return serviceRequestVMList.ToList();
            }
            catch
            {
                throw;
            }
        }

        public async Task<int> UpdateLookUp_OpenServiceRequests()
        {
            try
            {
                // These domain keys choose which persisted lookup sets ProjectDAO reads under the
                // open-requests cache key.
                List<string> globalDomains = new List<string> { GlobalDomains.REPREASON, GlobalDomains.SRSUBTYPE, GlobalDomains.SRTYPE, GlobalDomains.CLASS_ATTRIBUTE, GlobalDomains.CRAFT, GlobalDomains.INITIALPHOTOPROMPT, GlobalDomains.INITIALVOICEPROMPT };
                ProjectDAO projectDAO = new ProjectDAO();
                var projectCheckListResponse = await projectDAO.GetPersistedData_PreCheckList(CacheConstants.OPENREQUESTS, globalDomains);
                var returnId = 0;

                return returnId;

            }
            catch
            {
                throw;
            }
        }
    }
}
