/*
 * Holds one priority option per row of WOPriorityDTO with text, value, flags, sort order, color,
 * initial, WOTask and TimeInHours; it matches SRPriorityDTO apart from that one column.
 */
using SQLite;
namespace WelveVo.Entities
{
        [Table("WOPriorityDTO")]
        public class WOPriorityDTO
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
            public string WOTask { get; set; }
            /// <summary>
            /// Nullable, so a priority with no time reads null rather than 0.
            /// </summary>
            public double? TimeInHours { get; set; }
        }
}
