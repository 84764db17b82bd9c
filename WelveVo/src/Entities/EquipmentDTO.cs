/*
 * Maps rows of the EquipmentDTO table keyed by EquipmentID, holding number, name, status, rate
 * unit, role and division details.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("EquipmentDTO")]
    public class EquipmentDTO:IDomainEntity
    {
        public EquipmentDTO() { }
        [PrimaryKey]
        public int EquipmentID { get; set; }
        public string EquipmentNumber { get; set; }
        public string EquipmentName { get; set; }
        public Boolean? IsActive { get; set; }
        public string Status { get; set; }
        public string RateUnit { get; set; }
        public int DomainID { get; set; }
        public int? ResourceRoleID { get; set; }
        /// <summary>
        /// Division IDs and their names are stored as separate columns and are not linked by this
        /// class.
        /// </summary>
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
    }
}
