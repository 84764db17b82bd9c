/*
 * Holds one SR type with estimated units and sort order; IsActive is a plain bool, defaulting to
 * false.
 */
namespace WelveVo.Models.Common
{
    public class SRTypeVM
    {
        public int SRTypeID { get; set; }
        public string SRTypeName { get; set; }
        public bool IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? DomainID { get; set; } 
        public double? EstimatedUnits { get; set; }
        public int? SortOrder { get; set; }
    }
}
