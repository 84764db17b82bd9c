/*
 * Holds one task with its timesheet, active, main and sub-task flags, department, estimated units,
 * sort order and work order type.
 */
namespace WelveVo.Models.Common
{
    public class TaskVM
    {
        public int TaskID { get; set; }
        public string TaskName { get; set; }
        public string Description { get; set; }
        public bool IsForTimeSheet { get; set; }
        public bool IsActive { get; set; }
        public bool IsMainTask { get; set; }
        public bool IsSubTask { get; set; }
        public int? DepartmentID { get; set; }
        public int DomainID { get; set; }
        public double? EstimatedUnits { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>
        /// WOTypeName sits beside WOTypeID, and nothing in this class keeps the two in step.
        /// </summary>
        public int? WOTypeID { get; set; }
        public string WOTypeName { get; set; }

        /// <summary>
        /// Displays as TaskName.
        /// </summary>
        public override string ToString()
        {
            return this.TaskName;
        }
    }
}
