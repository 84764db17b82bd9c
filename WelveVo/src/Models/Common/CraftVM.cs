/*
 * Holds one craft record; unlike several sibling classes its IsActive flag is a plain bool, so it
 * defaults to false.
 */
namespace WelveVo.Models.Common
{
    public class CraftVM
    {
        public int CraftID { get;set;}
        public string CraftName { get;set;}
        public bool IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
