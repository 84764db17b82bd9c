/*
 * Maps rows of the CrewDTO table, keyed by CrewID, with crew details and the IDs and names of its
 * lead and supervisor.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("CrewDTO")]
    public class CrewDTO : IDomainEntity
    {
        public CrewDTO() { }
        [PrimaryKey]
        public int CrewID { get; set; }
        public String CrewNumber { get; set; }
        public String CrewName { get; set; }
        public int? LeadID { get; set; }
        public Boolean IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        /// <summary>
        /// Kept in its own column beside LeadID; the two are set independently.
        /// </summary>
        public string LeadName { get; set; }
        public int? SupervisorID { get; set; }
        public string SupervisorName { get; set; }
    }
}
