/*
 * Maps rows of ResolutionDTO keyed by ResolutionID, with a name, active flag, optional department
 * and sort order, and a DomainID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ResolutionDTO")]
    public class ResolutionDTO: IDomainEntity
    {
        public ResolutionDTO() { }
        [PrimaryKey]
        public int ResolutionID { get; set; }
		public String ResolutionName { get; set; }
		public Boolean IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
