/*
 * Builds lookup data for the current domain. GetResourceRolesTree returns a domain root node whose
 * Items hold that domain's active resource roles plus roles with no domain, for one resource type.
 * GetResolutionByDepartment returns resolutions for given departments as LookupVM items sorted by
 * text. Both read the domain from GetDomain and query sqlDatabase asynchronously.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Models.Common;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Returns a root TreeVM for the resource type named by resource; an unrecognised value
        /// returns the root with no text, id, category or items set.
        /// </summary>
        async public Task<TreeVM> GetResourceRolesTree(string resource)
        {
            try
            {
                var domainID = this.GetDomain();
                // The domain row supplies the root node's text and id in each handled case.
                DomainDTO itemparent = await sqlDatabase.Table<DomainDTO>().Where(e => e.DomainID == domainID).FirstOrDefaultAsync();
                TreeVM viewLst = new TreeVM();
                switch (resource)
                {
                    case "Labor":
                        {
                            // Roles with a null DomainID are shared ones and are included
                            // alongside the current domain's roles.
                            var _Items = await sqlDatabase.Table<ResourceRoleDTO>().Where(t => t.ResourceType == "Labor" && t.IsActive == true
                            && (t.DomainID == domainID || t.DomainID == null)).ToListAsync();
                            viewLst.text = itemparent.DomainName;
                            viewLst.id = itemparent.DomainID;
                            viewLst.Category = "Domain";
                            // Roles are added to one flat list, each followed by its direct
                            // children. A role already in the list is skipped, so each id appears
                            // once. For example, with Crew (id 5, no parent) and Apprentice (id 7,
                            // parent 5), Apprentice sorts first and is added. Crew is added next,
                            // and its child 7 is then skipped.
                            foreach (var role in _Items.OrderBy(r => r.RoleName))
                            {
                                var items = _Items.Where(r => r.ParentRoleID == role.ResourceRoleID).ToList();
                                // HasChildren is true only when some loaded role names this role
                                // as its parent. A missing parent becomes ParentId 0.
                                var tree = new TreeVM() { id = role.ResourceRoleID, text = role.RoleName, RoleRate = role.RoleRate, ParentId = role.ParentRoleID == null ? 0 : role.ParentRoleID.Value, Category = "EmployeeRole", IsParentDepartment = items.Any(), HasChildren = items.Any() };
                                if (viewLst.Items.Where(n => n.id == role.ResourceRoleID).Count() == 0)
                                    viewLst.Items.Add(tree);

                                foreach (var role1 in items)
                                {
                                    // Children are always marked as leaves here, even if they have
                                    // children of their own; the outer loop does not correct that
                                    // when it skips the duplicate.
                                    var tree1 = new TreeVM() { id = role1.ResourceRoleID, text = role1.RoleName, RoleRate = role1.RoleRate, ParentId = role1.ParentRoleID == null ? 0 : role1.ParentRoleID.Value, Category = "EmployeeRole", IsParentDepartment = false };
                                    tree1.HasChildren = false;
                                    if (viewLst.Items.Where(n => n.id == role1.ResourceRoleID).Count() == 0)
                                        viewLst.Items.Add(tree1);
                                }
                            }
                            break;
                        }

                    case "Equipment":
                        {
                            var _Items = await sqlDatabase.Table<ResourceRoleDTO>().Where(t => t.ResourceType == "Equipment" && t.IsActive == true
                            && (t.DomainID == domainID || t.DomainID == null)).ToListAsync();
                            viewLst.text = itemparent.DomainName;
                            viewLst.id = itemparent.DomainID;
                            viewLst.Category = "Domain";
                            // Equipment roles are projected without ordering or child detection,
                            // and the result replaces Items.
                            viewLst.Items = _Items.Select(role => new TreeVM()
                            {
                                id = role.ResourceRoleID,
                                text = role.RoleName,
                                RoleRate = role.RoleRate,
                                ParentId = role.ParentRoleID == null ? 0 : role.ParentRoleID.Value,
                                IsParentDepartment = false,
                                Category = "EquipmentRole"
                            }).ToList();
                            break;
                        }

                    case "Contractor":
                        {
                            var _Items = await sqlDatabase.Table<ResourceRoleDTO>().Where(t => t.ResourceType == "Contractor" && t.IsActive == true
                            && (t.DomainID == domainID || t.DomainID == null)).ToListAsync();
                            viewLst.text = itemparent.DomainName;
                            viewLst.id = itemparent.DomainID;
                            viewLst.Category = "Domain";
                            // Same flat projection as Equipment, but each node is tagged with the
                            // "EmployeeRole" category.
                            viewLst.Items = _Items.Select(role => new TreeVM()
                            {
                                id = role.ResourceRoleID,
                                text = role.RoleName,
                                RoleRate = role.RoleRate,
                                ParentId = role.ParentRoleID == null ? 0 : role.ParentRoleID.Value,
                                IsParentDepartment = false,
                                Category = "EmployeeRole"
                            }).ToList();
                            break;
                        }

                    default:
                        { break; }
                }
                return viewLst;
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }

        async public Task<IList<LookupVM>> GetResolutionByDepartment(List<int?> dept)
        {
            try
            {
                var domainID = this.GetDomain();
                List<ResolutionDTO> _Dtos = new List<ResolutionDTO>();
                // With a department list, resolutions for those departments and those with no
                // department are returned. A null list returns only resolutions with no
                // department. Both results are limited to the current domain.
                if (dept != null)
                {

                    _Dtos = await sqlDatabase.Table<ResolutionDTO>().Where(resolution =>
                    dept.Contains(resolution.DepartmentID) || resolution.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();

                }
                else
                {
                    _Dtos = await sqlDatabase.Table<ResolutionDTO>().Where(resolution =>
                    resolution.DepartmentID == null).Where(t => t.DomainID == domainID).ToListAsync();
                }

                var _Items = new List<LookupVM>();
                foreach (var d in _Dtos)
                {
                    _Items.Add(LookupMappers.Map_ResolutionDTO_LookupVM(d));
                }
                // Sorting by mapped Text gives a name order regardless of how the rows came from
                // the database.
                return _Items.OrderBy(p => p.Text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
