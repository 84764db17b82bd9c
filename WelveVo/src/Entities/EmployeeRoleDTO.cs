/*
 * Links an EmployeeID to a ResourceRoleID, one pairing per row, keyed by EmployeeRoleID.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("EmployeeRoleDTO")]
    public class EmployeeRoleDTO
    {
        public EmployeeRoleDTO() { }
        [PrimaryKey]
        public int EmployeeRoleID { get; set; }
		public int ResourceRoleID { get; set; }
		public int EmployeeID { get; set; }
    }
}
