/*
 * Reads craft lookups and resource role trees from the local SQLite database, scoped to one
 * domain. Both craft queries keep active crafts of the current domain that belong to one of the
 * given departments or have no department, then sort them by SortOrder and map each to a LookupVM.
 * GetResourceListAsync loads the roles of one resource type, maps each to a TreeVM node, links
 * nodes through ParentRoleID and returns the first root it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using WelveVo.Entities;
using WelveVo.Models.Common;
using WelveVo.Mappers;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        public async Task<IList<LookupVM>> GetCraftsAsync(List<int?> dept)
        {
            try
            {
                int domainID = GetDomain();
                List<CraftDTO> entities = new List<CraftDTO>();
                // A null list returns only crafts without a department, and an empty list gives
                // the same rows, because Contains then matches nothing.
                if (dept != null)
                {
                    entities = await sqlDatabase.Table<CraftDTO>().Where(
                    craft =>
                    craft.IsActive == true && (dept.Contains(craft.DepartmentID) || craft.DepartmentID == null)).Where(d => d.DomainID == domainID)
                    .ToListAsync();
                }
                else
                {
                    entities = await sqlDatabase.Table<CraftDTO>().Where(
                    craft =>
                    craft.IsActive == true && (craft.DepartmentID == null)).Where(d => d.DomainID == domainID)
                    .ToListAsync();
                }
                var items = new List<LookupVM>();
                // Sorting runs in memory after the query, and OrderBy is stable, so crafts with
                // equal SortOrder keep the order the database returned.
                foreach (var entity in entities.OrderBy(t => t.SortOrder).ToList())
                    items.Add(LookupMappers.Map_CraftDTO_LookupVM(entity));
                return items.ToList();
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers see the same
                // exception as without the try block.
                throw;
            }
        }
        public async Task<IList<LookupVM>> GetCraftsByDepartmentsAsync(List<int?> deptIds)
        {
            int domainID = GetDomain();
            List<CraftDTO> entities = new List<CraftDTO>();
            // Null and empty lists are both sent to the branch that returns only crafts without a
            // department.
            if (deptIds != null && deptIds.Count > 0)
            {
                entities = await sqlDatabase.Table<CraftDTO>().Where(
                                craft => craft.IsActive == true && (deptIds.Contains(craft.DepartmentID) || craft.DepartmentID == null))
                                .Where(d => d.DomainID == domainID)
                                .ToListAsync();
            }
            else
            {
                entities = await sqlDatabase.Table<CraftDTO>().Where(
                            craft => craft.IsActive == true && craft.DepartmentID == null)
                            .Where(d => d.DomainID == domainID)
                            .ToListAsync();
            }
            var items = new List<LookupVM>();
            foreach (var entity in entities.OrderBy(t=> t.SortOrder).ToList())
                items.Add(LookupMappers.Map_CraftDTO_LookupVM(entity));
            return items.ToList();
        }
        public async Task<TreeVM> GetResourceListAsync(string resource)
        {
            var roots = new TreeVM();
            var domain = await sqlDatabase.Table<DomainDTO>().Where(t => t.DomainName != null)
                .FirstOrDefaultAsync();
            // Use the first domain row that has a name. If there is none, fall back to the stored DomainID
            // (0 when none is stored).
            var domainID = domain != null ? domain.DomainID : GetDomain();

            var resourceRoles = await sqlDatabase.Table<ResourceRoleDTO>().Where(t => t.ResourceType == resource).Where(t => t.DomainID == domainID)
                .ToListAsync();
            // The nodes are built once and reused by reference, so children added to a node later
            // also appear under any root that holds it. The loop below relies on each node's id
            // matching its role's ResourceRoleID.
            var map = resourceRoles.Select(res => LookupMappers.Map_ResourceRoleDTO_TreeVM(res, resource)).ToList();

            foreach (var role in map)
            {
                // A node with id 0 is never made a root and gets no children here, though it can
                // still be attached as another role's child.
                if (role.id == 0)
                {
                    continue;
                }

                //root department
                var parentRole = resourceRoles.FirstOrDefault(r => r.ParentRoleID == null && r.ResourceRoleID == role.id);
                // A role with no parent is a root. It is added to roots at most once, and its
                // children are attached below like any other role's.
                if (parentRole != null)
                {
                    var parent = map.FirstOrDefault(n => n.id == parentRole.ResourceRoleID);
                    if (parent != null && !roots.Items.Contains(parent))
                    {
                        roots.Items.Add(parent);
                    }
                }

                // This finds the first node with this id, which is role itself unless ids repeat;
                // with repeated ids, children go to that first node.
                var parentItem = map.FirstOrDefault(n => n.id == role.id);
                if (parentItem == null)
                    continue;
                // Every role that names this one as its parent is attached as its child.
                foreach (var childrenRole in resourceRoles.Where(r => r.ParentRoleID == parentItem.id))
                {
                    // Example: role 1 with no parent and roles 2 and 3 with ParentRoleID 1 give
                    // root 1 with children 2 and 3.
                    var children = map.FirstOrDefault(n => n.id == childrenRole.ResourceRoleID);
                    if (children != null)
                        parentItem.Items.Add(children);
                }
            }
            // Only the first root is returned and any other roots are dropped; the result is null
            // when no role is a root.
            return roots.Items.FirstOrDefault();
        }
    }
}
