
/*
 * Holds one inspection type with its domain; IsActive is a nullable bool, so unset means neither
 * true nor false.
 */
namespace WelveVo.Models.Common
{
    /// <summary>
    /// Inspection type entry.
    /// </summary>
    public class InspectionTypeVM
    {
        public InspectionTypeVM()
        {

        }
        public int InspectionTypeID { get; set; }
        public string InspectionType { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
    }
}
