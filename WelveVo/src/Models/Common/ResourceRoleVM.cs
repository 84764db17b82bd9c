/*
 * Holds one resource role with its type, optional parent role, department and rate; even DomainID
 * is nullable here.
 */
namespace WelveVo.Models.Common
{
    public class ResourceRoleVM
    {
        public int ResourceRoleID { get; set; }
        public string ResourceType { get; set; }
        public string RoleName { get; set; }
        public int? ParentRoleID { get; set; }
        public int? DepartmentID { get; set; }
        public double? RoleRate { get; set; }
        public bool? IsActive { get; set; }
        public int? DomainID { get; set; }
    }
}
