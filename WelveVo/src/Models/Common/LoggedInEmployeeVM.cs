/*
 * Holds the signed-in employee's details; it mirrors EmployeeVM but adds UserName and has no
 * EmployeeWarehouseID.
 */
namespace WelveVo.Models.Common
{
    public class LoggedInEmployeeVM
    {
        public int EmployeeID { get; set; }
        public string EmployeeNumber { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The rates and flags here are non-nullable, unlike in EmployeeVM, so a missing value
        /// reads as 0 or false instead of null.
        /// </summary>
        public double HourlyRate { get; set; }
        public double HolidayRate { get; set; }
        public double OverTimeRate { get; set; }
        public double OtherRate { get; set; }
        public int? UserID { get; set; }
        public int? SupervisorID { get; set; }
        public bool IsSupervisor { get; set; }
        public bool IsLeadWorker { get; set; }
        public bool IsResource { get; set; }
        public bool IsActive { get; set; }
        public string UserName { get; set; }
        public int DomainID { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
    }
}
