using SQLite;

namespace WelveVo.Models.EmployeeTimeCard
{
    /// <summary>
    /// A craft of a department.
    /// </summary>
    [Table("DepartmentCraftDTO")]
    public class DepartmentCraftDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int? DepartmentID { get; set; }
        public int? CraftID { get; set; }
        public int? DomainID { get; set; }
    }

    [Table("RAMCraftDTO")]
    public class RAMCraftDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int? CraftID { get; set; }
        public string CraftName { get; set; }
        public int? DomainID { get; set; }
    }

    /// <summary>
    /// The department that a work order's operation runs in.
    /// </summary>
    [Table("WorkOrderOperationDTO")]
    public class WorkOrderOperationDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int? WODept { get; set; }
    }

    /// <summary>
    /// A resource line of a work order: LineType "Labor", "Equipment" or "Contractor".
    /// </summary>
    [Table("WorkOrderResourceDTO")]
    public class WorkOrderResourceDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string LineType { get; set; }
        public int? EmployeeID { get; set; }
        public int? EquipmentID { get; set; }
        public int? VendorID { get; set; }
    }
}
