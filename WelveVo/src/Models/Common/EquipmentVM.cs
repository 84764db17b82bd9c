/*
 * Holds one equipment record with its number, name, status, rate unit, role link and division
 * placement.
 */
namespace WelveVo.Models.Common
{
    public class EquipmentVM
    {
        public int EquipmentID { get; set; }
        public string EquipmentNumber { get; set; }
        public string EquipmentName { get; set; }
        public bool? IsActive { get; set; }
        public string Status { get; set; }
        public string RateUnit { get; set; }
        public int DomainID { get; set; }
        public int? ResourceRoleID { get; set; }
        /// <summary>
        /// The division fields take the same form as on EmployeeVM and VendorContractorVM: nullable
        /// IDs beside display names.
        /// </summary>
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
    }
}
