/*
 * Holds one work order type record; IsActive, DepartmentID and SortOrder are nullable and may be
 * left unset.
 */
namespace WelveVo.Models.Common
{
    public class WorkOrderTypeVM
    {
        public int WOTypeID { get; set; }
        public string WOTypeName { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? SortOrder { get; set; }
    }
}
