/*
 * Maps rows of VendorDTO keyed by VendorID: number, name, type, contact, nullable rate and active
 * flag, an optional role, and division IDs with their names.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("VendorDTO")]

    public class VendorDTO : IDomainEntity
    {
        public VendorDTO() { }
        [PrimaryKey]
        public int VendorID { get; set; }
        public string VendorNumber { get; set; }
        public string VendorName { get; set; }
        public Boolean? IsActive { get; set; }
        public double? HourlyRate { get; set; }
        public string VendorType { get; set; }
        public string ContactName { get; set; }
        public int DomainID { get; set; }
        public int? ResourceRoleID { get; set; }
        /// <summary>
        /// Each division ID and its name are separate columns; nothing in this class links them.
        /// </summary>
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
    }
}
