/*
 * Holds one resolution record; IsActive, DepartmentID and SortOrder are nullable, in the same
 * layout as CauseVM.
 */
namespace WelveVo.Models.Common
{
    public class ResolutionVM
    {
        public int ResolutionID { get; set; }
        public string ResolutionName { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? SortOrder { get; set; }
    }
}
