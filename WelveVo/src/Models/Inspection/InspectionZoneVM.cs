/*
 * Names one zone of an inspection type, with its sort order and domain ID; data only.
 */
namespace WelveVo.Models.Inspection
{
    public class InspectionZoneVM
    {
        public int InspectionTypeID { get; set; }
        public string InspectionZone { get; set; }
        public int SortOrder { get; set; }
        public int DomainID { get; set; }
    }
}
