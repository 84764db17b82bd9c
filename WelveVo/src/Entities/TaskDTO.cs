/*
 * Maps rows of TaskDTO keyed by TaskID: name, description, four non-nullable flags that default to
 * false, optional department, estimated units and sort order, and DomainID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("TaskDTO")]
    public class TaskDTO : IDomainEntity
    {
        public TaskDTO() { }
        [PrimaryKey]
        public int TaskID { get; set; }
        public String TaskName { get; set; }
        public String Description { get; set; }
        public bool IsForTimeSheet { get; set; }
        public bool IsActive { get; set; }
        public bool IsMainTask { get; set; }
        public bool IsSubTask { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public double? EstimatedUnits { get; set; }
        public int? SortOrder { get; set; }
    }
}
