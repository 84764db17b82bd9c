/*
 * Maps each row of the CauseDTO table to an object; CauseID is not generated, so a plain insert
 * with an existing CauseID fails on the primary key.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("CauseDTO")]
    public class CauseDTO:IDomainEntity
    {
        public CauseDTO() { }
        [PrimaryKey]
        public int CauseID { get; set; }
		public String CauseName { get; set; }
		public Boolean IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
