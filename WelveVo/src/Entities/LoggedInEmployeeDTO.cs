using System;
using SQLite;
namespace WelveVo.Entities
{
        /// <summary>
        /// The signed-in employee. Its fields match EmployeeDTO, but the flags and rates are
        /// non-nullable and it exposes DomainID rather than CurrentDomainID.
        /// </summary>
        [Table("LoggedInEmployeeDTO")]
        public class LoggedInEmployeeDTO
        {
            /// <summary>
            /// Gets or sets the employee identifier.
            /// </summary>
            [PrimaryKey]
            public int EmployeeID { get; set; }
            /// <summary>
            /// Gets or sets the employee number.
            /// </summary>
            /// <value>The employee number.</value>
            public String EmployeeNumber { get; set; }
            /// <summary>
            /// Gets or sets the name of the employee.
            /// </summary>
            /// <value>The name of the employee.</value>
            public String FullName { get; set; }
            /// <summary>
            /// Gets or sets the first name.
            /// </summary>
            /// <value>The first name.</value>
            public String FirstName { get; set; }
            /// <summary>
            /// Gets or sets the last name.
            /// </summary>
            /// <value>The last name.</value>
            public String LastName { get; set; }
            /// <summary>
            /// Gets or sets the hourly rate.
            /// </summary>
            /// <value>The hourly rate.</value>
            public double HourlyRate { get; set; }
            /// <summary>
            /// Gets or sets the holiday rate.
            /// </summary>
            /// <value>The holiday rate.</value>
            public double HolidayRate { get; set; }
            /// <summary>
            /// Gets or sets the over time rate.
            /// </summary>
            /// <value>The over time rate.</value>
            public double OverTimeRate { get; set; }
            /// <summary>
            /// Gets or sets the other rate.
            /// </summary>
            /// <value>The other rate.</value>
            public double OtherRate { get; set; }
            /// <summary>
            /// Gets or sets the user identifier.
            /// </summary>
            /// <value>The user identifier.</value>
            public int? UserID { get; set; }
            /// <summary>
            /// Gets or sets the supervisor identifier.
            /// </summary>
            /// <value>The supervisor identifier.</value>
            public int? SupervisorID { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is supervisor.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is supervisor; otherwise, <c>false</c>.
            /// </value>
            public bool IsSupervisor { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is lead worker.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is lead worker; otherwise, <c>false</c>.
            /// </value>
            public bool IsLeadWorker { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is resource.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is resource; otherwise, <c>false</c>.
            /// </value>
            public bool IsResource { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is active.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
            /// </value>
            public bool IsActive { get; set; }
            /// <summary>
            /// Gets or sets the name of the user.
            /// </summary>
            /// <value>The name of the user.</value>
            public String UserName { get; set; }
            /// <summary>
            /// Gets or sets the current domain identifier.
            /// </summary>
            /// <value>The current domain identifier.</value>
            public int DomainID { get; set; }

            /// <summary>
            /// Division ids are kept with their names for offline display.
            /// </summary>
            public int? ParentDivisionID { get; set; }
            public string ParentDivision { get; set; }
            public int? DivisionID { get; set; }
            public string Division { get; set; }
        }
}
