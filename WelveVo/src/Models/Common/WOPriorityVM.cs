/*
 * Work order priority option shaped like SRPriorityVM but with WOTask in place of SRType;
 * SortOrder and DomainID are nullable, so unset differs from zero.
 */
namespace WelveVo.Models.Common
{
    public  class WOPriorityVM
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

        public string WOTask { get; set; }

        public double? TimeInHours { get; set; }

    }
}
