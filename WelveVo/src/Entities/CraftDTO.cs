/*
 * Maps each row of the CraftDTO table to an object keyed by CraftID, which must be set before
 * insert because it is not generated.
 */
using System; 
using SQLite;

namespace WelveVo.Entities
{
    [Table("CraftDTO")]
    public class CraftDTO:IDomainEntity
    {
        public CraftDTO() { }
        [PrimaryKey]
        public int CraftID { get; set; }
		public String CraftName { get; set; }
		public Boolean IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
