/*
 * Links one employee ID to one resource role ID under its own record ID.
 */
namespace WelveVo.Models.Common
{
    public class EmployeeRoleVM
    {
        public int EmployeeRoleID { get; set; }
        public int ResourceRoleID { get; set; }
        public int EmployeeID { get; set; }
    }
}
