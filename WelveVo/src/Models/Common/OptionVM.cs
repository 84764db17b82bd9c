/*
 * Holds one option row with display colour, default and active flags, sort order, owning domain
 * and option-table link.
 */
namespace WelveVo.Models.Common
{
    public class OptionVM
    {
        public int ID { get; set; }
        public string OptionName { get; set; }
        public string OptionID { get; set; }
        public string OptionValue { get; set; }
        public string Color { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// SortOrder, DomainID and OptionTableID are nullable, so they may be unset.
        /// </summary>
        public int? SortOrder { get; set; }
        public int? DomainID { get; set; }
        public int? OptionTableID { get; set; }
    }
}
