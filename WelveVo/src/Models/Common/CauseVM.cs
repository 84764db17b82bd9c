/*
 * Holds one cause record; IsActive, DepartmentID and SortOrder are nullable and may be left unset.
 */
namespace WelveVo.Models.Common
{
    public class CauseVM
    {
        public int CauseID { get; set; }
        public string CauseName { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? SortOrder { get; set; }
    }
}
