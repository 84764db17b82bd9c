/*
 * Reads employees from the local SQLite database and shapes them into lists for the UI, all scoped
 * to the current domain from GetDomain. OL_GetMentionEmployees filters active employees, maps each
 * to a mention entry and sorts the result by name. OL_GetLeadResourceNames loads both employees
 * and role rows, joins them in memory and returns id and name pairs for one resource role.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Gets the mention employees asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<List<CommentMentionVM>> OL_GetMentionEmployees ( )
        {
            try
            {
                int domainID = GetDomain ( );

                // The logged-in employee's ID comes from stored preferences, with 0 as the
                // fallback, so the current user is left out of their own mention list.
                int loggedInEmployee = Preferences.Get ( "EmployeeID" , 0 );

                // Only active employees with a positive UserID in the current domain are kept.
                List<EmployeeDTO> employeeList =
                    await sqlDatabase.Table<EmployeeDTO> ( ).Where ( r => r.UserID > 0 && r.IsActive == true && r.CurrentDomainID == domainID && r.EmployeeID != loggedInEmployee )
                    .ToListAsync ( );

                List<CommentMentionVM> comments = new List<CommentMentionVM> ( );
                {
                    foreach ( var emp in employeeList )
                    {
                        comments.Add ( LookupMappers.Map_EmployeeDTO_CommentMentionVM ( emp ) );
                    }
                }
                // Sorting happens after mapping, on the mapped name field.
                return comments.OrderBy ( e => e.name ).ToList();

            }
            catch ( Exception ) { throw; }
        }

        /// <summary>
        /// Gets the resources.
        /// </summary>
        /// <returns></returns>
        public async Task<List<LookupVM>> OL_GetLeadResourceNames ( int roleId )
        {
            try
            {
                int domainID = GetDomain ( );
                // Every role row is loaded, and the join and role filter run in memory on the
                // fetched lists.
                var employeeRoles = await sqlDatabase.Table<EmployeeRoleDTO> ( ).ToListAsync ( );
                return ( await sqlDatabase.Table<EmployeeDTO> ( ).Where ( l => l.IsResource == true && l.CurrentDomainID == domainID
                && l.IsActive == true && l.IsLeadWorker == true ).ToListAsync ( ) ).
                    Join ( employeeRoles, emp => emp.EmployeeID, role => role.EmployeeID, ( emp, role ) => new { emp, role } )
                    .Where ( a => a.role.ResourceRoleID == roleId ).OrderBy ( a => a.emp.FullName ).Select ( a => new LookupVM ( )
                    {
                        Id = a.emp.EmployeeID,
                        Text = a.emp.FullName
                    } ).ToList ( );
            }
            catch ( Exception ) { throw; }
        }
    }
}
