/*
 * Maps rows of ResourceRoleDTO keyed by ResourceRoleID: a resource type and role name, plus
 * nullable parent role, department, rate, active flag and DomainID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ResourceRoleDTO")]
    public class ResourceRoleDTO
    {
        public ResourceRoleDTO() { }
        [PrimaryKey]
        public int ResourceRoleID { get; set; }
        public string ResourceType { get; set; }
        public String RoleName { get; set; }
        public int? ParentRoleID { get; set; }
        public int? DepartmentID { get; set; }
        public double? RoleRate { get; set; }
        public Boolean? IsActive { get; set; }
        public int? DomainID { get; set; }
    }
}
