/*
 * Maps rows of ServiceRequestTypeDTO keyed by SRTypeID, with a name, active flag, and nullable
 * department, domain, estimated units and sort order.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ServiceRequestTypeDTO")]
    public class ServiceRequestTypeDTO
    {
        public ServiceRequestTypeDTO() { }
        [PrimaryKey]
        public int SRTypeID { get; set; }
		public String SRTypeName { get; set; }
		public Boolean IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? DomainID { get; set; }
        public double? EstimatedUnits { get; set; }
        public int? SortOrder { get; set; }
    }
}
