/*
 * Holds one option per row of OptionDTO, keyed by the int ID, with a separate string OptionID, its
 * name and value, default and active flags, sort order, color and optional DomainID and
 * OptionTableID.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("OptionDTO")]
    public class OptionDTO
    {
        public OptionDTO() { }
        [PrimaryKey]
        public int ID { get; set; }
        public string OptionName { get; set; }
        public string OptionID { get; set; }
        public string OptionValue { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
        public int? SortOrder { get; set; }
        public string Color { get; set; }
        public int? DomainID { get; set; }
        public int? OptionTableID { get; set; }
    }
}
