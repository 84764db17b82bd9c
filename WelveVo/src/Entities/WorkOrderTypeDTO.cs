/*
 * Maps rows of WorkOrderTypeDTO keyed by WOTypeID, with a name, DomainID, and a nullable active
 * flag, department and sort order.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("WorkOrderTypeDTO")]
    public class WorkOrderTypeDTO : IDomainEntity
    {
        public WorkOrderTypeDTO() { }
        [PrimaryKey]
        public int WOTypeID { get; set; }
        public string WOTypeName { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? SortOrder { get; set; }
    }
}
