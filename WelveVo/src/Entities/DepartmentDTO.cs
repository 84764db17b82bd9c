/*
 * Maps rows of the DepartmentDTO table keyed by DepartmentID; ParentDepartmentID and CraftID are
 * nullable, so a department can have neither set.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("DepartmentDTO")]
    public class DepartmentDTO:IDomainEntity
    {
        public DepartmentDTO() { }
        [PrimaryKey]
        public int DepartmentID { get; set; }
		public String DepartmentName { get; set; }
		public int DomainID { get; set; }
		public Boolean? IsActive { get; set; }
        public int? SortOrder { get; set; }
        public int? ParentDepartmentID { get; set; }
        public int? CraftID { get; set; }
    }
}
