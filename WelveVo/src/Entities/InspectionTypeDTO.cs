/*
 * Maps rows of the InspectionTypeDTO table: an InspectionTypeID key, its name, DomainID and a
 * nullable IsActive flag.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("InspectionTypeDTO")]
    public class InspectionTypeDTO:IDomainEntity
    {
        public InspectionTypeDTO() { }
        [PrimaryKey]
        public int InspectionTypeID { get; set; }
        public string InspectionType { get; set; }
        public int DomainID { get; set; }
        public Boolean? IsActive { get; set; }
    }
}
