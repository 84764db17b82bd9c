/*
 * Holds one priority option per row of SRPriorityDTO: text and value, default and active flags,
 * sort order, color, initial, SRType and a nullable TimeInHours. It matches WOPriorityDTO except
 * SRType replaces WOTask.
 */
using SQLite;
namespace WelveVo.Entities
{
    [Table("SRPriorityDTO")]
    public class SRPriorityDTO
        {
            [PrimaryKey]
            public int PriorityID { get; set; }
            public string PriorityText { get; set; }
            public string PriorityValue { get; set; }
            public bool IsDefault { get; set; }
            public bool IsActive { get; set; }
            public int? SortOrder { get; set; }
            public int? DomainID { get; set; }
            public string Color { get; set; }
            public string OptionInitial { get; set; }
            public string SRType { get; set; }
            public double? TimeInHours { get; set; }
        }
}
