/*
 * Reads cause, crew and task lookup lists for the current domain, narrowed to a set of
 * departments. Each method takes the domain from GetDomain and queries for rows in that domain
 * whose DepartmentID is in the given list or is null. It then maps each row to a view model
 * through LookupMappers and sorts the list in memory. Rows with a null DepartmentID are shared and
 * come back for any department set, including a null one. The catch blocks only rethrow, so query
 * errors reach the caller with their stack intact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Entities;
using WelveVo.Mappers;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
            #region Cause

            /// <summary>
            /// Returns causes of the given departments plus department-less ones. For dept = [3,
            /// 5], causes with DepartmentID 5 or null are kept and one with 7 is dropped. A null
            /// dept keeps only null-department causes, and an empty list gives the same result
            /// because Contains matches nothing.
            /// </summary>
            public async Task<IList<CauseVM>> GetCauses(List<int?> dept)
            {
                try
                {
                    var domainID = GetDomain();

                    List<CauseDTO> causelist = new List<CauseDTO>();
                    if (dept != null)
                    {
                        // Both Where calls form one filter applied before ToListAsync, so only
                        // matching rows are loaded.
                        causelist = await sqlDatabase.Table<CauseDTO>().Where(cause => dept.Contains(cause.DepartmentID) || cause.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                    }
                    else
                    {
                        causelist = await sqlDatabase.Table<CauseDTO>().Where(cause => cause.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                    }

                    List<CauseVM> causes = new List<CauseVM>();

                    foreach (CauseDTO cause in causelist)
                    {
                        causes.Add(LookupMappers.Map_CauseDTO_CauseVM(cause)); 
                    }

                    // Sorting runs after mapping on the view model's SortOrder; ties keep the
                    // order the query returned them in.
                    return causes.OrderBy(t => t.SortOrder).ToList();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            #endregion Cause

            #region Crew

            /// <summary>
            /// Crew counterpart of GetCauses, with the same department and domain filter, each crew
            /// mapped to a LookupVM and sorted by Text.
            /// </summary>
            public async Task<IList<LookupVM>> GetCrewList(List<int?> dept)
            {
                try
                {
                    var domainID = GetDomain();

                    List<CrewDTO> crewList = new List<CrewDTO>();
                    if (dept != null)
                    {
                        crewList = await sqlDatabase.Table<CrewDTO>().Where(crew => dept.Contains(crew.DepartmentID) || crew.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                    }
                    else
                    {
                        crewList = await sqlDatabase.Table<CrewDTO>().Where(crew => crew.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                    }

                    List<LookupVM> crews = new List<LookupVM>();

                    foreach (CrewDTO crew in crewList)
                    {
                        crews.Add(LookupMappers.Map_CrewDTO_LookupVM(crew));
                    }

                    return crews.OrderBy(t => t.Text).ToList();
                }
                catch (Exception)
                {
                    throw;
                }
            }

        /// <summary>
        /// Differs from GetCrewList only in sending an empty deptIds list down the null-department
        /// branch. Contains on an empty list matches no row, so both methods return the same crews
        /// for empty input.
        /// </summary>
        public async Task<IList<LookupVM>> GetCrewListByDeptList(List<int?> deptIds)
        {
            try
            {
                var domainID = GetDomain();

                List<CrewDTO> crewList = new List<CrewDTO>();
                if (deptIds != null && deptIds.Count > 0)
                {
                    crewList = await sqlDatabase.Table<CrewDTO>().Where(crew => deptIds.Contains(crew.DepartmentID) || crew.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                }
                else
                {
                    crewList = await sqlDatabase.Table<CrewDTO>().Where(crew => crew.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                }

                List<LookupVM> crews = new List<LookupVM>();

                foreach (CrewDTO crew in crewList)
                {
                    crews.Add(LookupMappers.Map_CrewDTO_LookupVM(crew));
                }

                return crews.OrderBy(t => t.Text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

            #endregion Crew

            #region Task

            /// <summary>
            /// Returns only tasks flagged both IsActive and IsMainTask, using the same department
            /// rule, ordered by TaskName.
            /// </summary>
            public async Task<IList<TaskVM>> GetTasks(List<int?> dept)
            {
                try
                {
                    var domainID = GetDomain();

                    List<TaskDTO> taskList = new List<TaskDTO>();
                    if (dept != null)
                    {
                        // The parentheses keep the department OR inside the active and main-task
                        // conditions. Without them, any null-department task would match, even an
                        // inactive one.
                        taskList = await sqlDatabase.Table<TaskDTO>().Where(task => task.IsActive == true && task.IsMainTask == true && (dept.Contains(task.DepartmentID) || task.DepartmentID == null)).Where(t => t.DomainID == domainID).ToListAsync();
                    }
                    else
                    {
                        taskList = await sqlDatabase.Table<TaskDTO>().Where(task => task.IsActive == true && task.IsMainTask == true && task.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                    }

                    List<TaskVM> tasks = new List<TaskVM>();

                    foreach (TaskDTO task in taskList)
                    {
                        tasks.Add(LookupMappers.Map_TaskDTO_TaskVM(task)); 
                    }

                    return tasks.OrderBy(t => t.TaskName).ToList();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            #endregion Task

    }
}
