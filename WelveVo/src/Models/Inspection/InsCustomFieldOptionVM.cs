/*
 * Holds one selectable option value for an inspection custom field, linked by InspectionFieldID,
 * with an optional active flag and a domain ID.
 */
namespace WelveVo.Models.Inspection
{
    public class InsCustomFieldOptionVM
    {
        public int InspectionFieldOptionID { get; set; }
        public int InspectionFieldID { get; set; }
        public string FieldOptionValue { get; set; }
        public bool? IsActive { get; set; }
        public int DomainID { get; set; }
    }
}
