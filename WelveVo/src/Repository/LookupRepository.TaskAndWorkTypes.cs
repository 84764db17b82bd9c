/*
 * Builds lookup lists of tasks, work order types and service request types for the current domain,
 * scoped by department ids. Each method reads the domain from GetDomain and queries one table
 * through sqlDatabase. Its filter mixes department-specific rows with shared rows whose
 * DepartmentID is null. The rows are then ordered by SortOrder in memory and mapped to LookupVM
 * through the LookupMappers helpers.
 */
using WelveVo.Common;
using WelveVo.Entities;
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static WelveVo.Mappers.LookupMappers;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {

        public async Task<IList<LookupVM>> GetTaskLookups(List<int?> deptIds)
        {
            try
            {
                var domainID = GetDomain();
                List<TaskDTO> tasks = new List<TaskDTO>();
                // A null or empty deptIds narrows the result to shared tasks; otherwise department
                // rows join them. Example: deptIds [3, 5] keeps active domain tasks with
                // DepartmentID 3, 5 or null, and drops one with 7.
                if (deptIds != null && deptIds.Count > 0)
                {
                    tasks = await sqlDatabase.Table<TaskDTO>().Where(task => task.IsActive == true && (task.DepartmentID == null || deptIds.Contains(task.DepartmentID))).Where(d => d.DomainID == domainID).ToListAsync();
                }
                else
                {
                    tasks = await sqlDatabase.Table<TaskDTO>().Where(task => task.IsActive == true && (task.DepartmentID == null)).Where(d => d.DomainID == domainID).ToListAsync();
                }
                List<LookupVM> objTasks = new List<LookupVM>();
                // Sorting runs after the query returns, so the database applies only the filters
                // and the mapped list keeps SortOrder order.
                foreach (TaskDTO task in tasks.OrderBy(t => t.SortOrder))
                    objTasks.Add(Map_TaskDTO_LookupVM(task));
                return objTasks.ToList();
            }
            catch (Exception ex)
            {
                // throw; rethrows the caught exception with its original stack trace, so callers
                // see the query failure itself.
                throw;
            }
        }


        public async Task<IList<LookupVM>> GetWoType(List<int?> dept)
        {
            try
            {
                var domainID = GetDomain();
                List<WorkOrderTypeDTO> woType = new List<WorkOrderTypeDTO>();
                // An empty list also takes this branch. Contains is then false for every row, so
                // only shared domain types come back, as in the else branch. No IsActive filter
                // applies in this method.
                if (dept != null)
                {
                    // The domain check binds only to the shared rows: a type whose DepartmentID is
                    // in the list matches whatever its DomainID is.
                    woType = await sqlDatabase.Table<WorkOrderTypeDTO>().Where(t => dept.Contains(t.DepartmentID) || (t.DepartmentID == null && t.DomainID == domainID)).ToListAsync();
                }
                else
                {
                    woType = await sqlDatabase.Table<WorkOrderTypeDTO>().Where(t => t.DepartmentID == null && t.DomainID == domainID).ToListAsync();
                }

                woType = woType.OrderBy(t => t.SortOrder).ToList();

                List<LookupVM> objWoTypes = new List<LookupVM>();
                foreach (WorkOrderTypeDTO type in woType)
                    objWoTypes.Add(Map_WorkOrderTypeDTO_LookupVM(type));
                return objWoTypes.ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same as GetTaskLookups but for work order types. Requires IsActive, and an empty list
        /// falls back to shared entries only.
        /// </summary>
        public async Task<IList<LookupVM>> GetWoType_CSS(List<int?> deptIds)
        {
            try
            {
                var domainID = GetDomain();
                List<WorkOrderTypeDTO> woType = new List<WorkOrderTypeDTO>();
                if (deptIds != null && deptIds.Count() > 0)
                {
                    // Here the domain and IsActive checks cover both the department rows and the
                    // shared rows.
                    woType = await sqlDatabase.Table<WorkOrderTypeDTO>().Where(t => (deptIds.Contains(t.DepartmentID) || t.DepartmentID == null) && t.DomainID == domainID && t.IsActive == true).ToListAsync();
                }
                else
                {
                    woType = await sqlDatabase.Table<WorkOrderTypeDTO>().Where(t => t.DepartmentID == null && t.DomainID == domainID && t.IsActive == true).ToListAsync();
                }

                woType = woType.OrderBy(t => t.SortOrder).ToList();

                List<LookupVM> objWoTypes = new List<LookupVM>();
                foreach (WorkOrderTypeDTO type in woType)
                    objWoTypes.Add(Map_WorkOrderTypeDTO_LookupVM(type));
                return objWoTypes.ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<IList<LookupVM>> GetSrTypes(List<int?> dept, bool isFilter = false)
        {
            try
            {
                int domainID = GetDomain();
                ObservableCollection<LookupVM> srTypes = new ObservableCollection<LookupVM>();

                List<ServiceRequestTypeDTO> srType = new List<ServiceRequestTypeDTO>();
                if (dept != null && dept.Count > 0)
                {
                    // Only dept[0] enters the query, and any further ids play no part. Example:
                    // dept [4, 9] returns active domain types with DepartmentID 4 or null, but not
                    // 9.
                    srType = await sqlDatabase.Table<ServiceRequestTypeDTO>().Where(t => (t.DomainID == domainID) && (t.DepartmentID == dept[0] || (t.DepartmentID == null))  && t.IsActive == true).ToListAsync();
                }
                else
                {
                    // Without departments, a DepartmentID of 0 counts as shared alongside null.
                    srType = await sqlDatabase.Table<ServiceRequestTypeDTO>().Where(t => (t.DomainID == domainID) && (t.DepartmentID == null || t.DepartmentID == 0) && t.IsActive == true).ToListAsync();
                }


                foreach (ServiceRequestTypeDTO sri in srType.OrderBy(t=> t.SortOrder))
                    srTypes.Add(Map_ServiceRequestTypeDTO_LookupVM(sri));

                // The caller receives a new ObservableCollection copied from srTypes, returned
                // through the IList signature.
                return new ObservableCollection<LookupVM>(srTypes);

            }

            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
