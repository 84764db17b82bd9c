/*
 * Holds one employee's identity, pay rates, supervisor and user links, status flags and division
 * placement.
 */
namespace WelveVo.Models.Common
{
    public class EmployeeVM
    {
        public int EmployeeID { get; set; }
        public string EmployeeNumber { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The four rates are nullable doubles, so an unset rate is null rather than zero.
        /// </summary>
        public double? HourlyRate { get; set; }
        public double? HolidayRate { get; set; }
        public double? OverTimeRate { get; set; }
        public double? OtherRate { get; set; }
        public int? UserID { get; set; }
        public int? SupervisorID { get; set; }
        public bool? IsSupervisor { get; set; }
        public bool? IsLeadWorker { get; set; }
        /// <summary>
        /// Among the flags only IsResource is a non-nullable bool, so it defaults to false when not
        /// set.
        /// </summary>
        public bool IsResource { get; set; }
        public bool? IsActive { get; set; }
        public int DomainID { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// Non-nullable, so it reads 0 when no value was assigned.
        /// </summary>
        public int EmployeeWarehouseID { get; set; }
    }
}
