
/*
 * Carries one crew record: its identifiers, name and active flag, owning domain and optional
 * department, plus nullable lead and supervisor IDs with display names beside them.
 */
namespace WelveVo.Models.Common
{
    /// <summary>
    /// Crew entry; LeadName and SupervisorName sit alongside their IDs.
    /// </summary>
    public class CrewVM
    {
        public int CrewID { get; set; }
        public string CrewNumber { get; set; }
        public string CrewName { get; set; }
        public bool IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public int? LeadID { get; set; }
        public string LeadName { get; set; }
        public int? SupervisorID { get; set; }
        public string SupervisorName { get; set; }
    }
}
