/*
 * Service request priority option with display colour, initial, sort order and a time in hours;
 * SortOrder and DomainID are nullable, so unset differs from zero.
 */
namespace WelveVo.Models.Common
{
    public  class SRPriorityVM
    {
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
