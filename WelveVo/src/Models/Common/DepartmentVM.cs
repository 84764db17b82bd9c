
/*
 * Holds one department record with domain and active flag; parent department and sort order may be
 * null.
 */
namespace WelveVo.Models.Common
{
    public class DepartmentVM
    {
        public int DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public int DomainID { get; set; }
        public bool IsActive { get; set; }
        public int? ParentDepartmentID { get; set; }
        public int? SortOrder { get; set; }
    }
}
