/*
 * Non-stock part record with vendor, class, account and item type. Clone makes a shallow copy with
 * MemberwiseClone. Strings and nullable values behave independently after cloning, but ClassID is
 * an object, so the clone refers to the same instance it holds.
 */
namespace WelveVo.Models.Common
{
	public class NonStockPartVM
	{
		public int PartID { get; set; }

		public string PartName { get; set; }

		public string PartNumber { get; set; }

		public string Manufacturer { get; set; }

		public string ModelNumber { get; set; }

		public string UOM { get; set; }

		public double Cost { get; set; }

		public int? VendorID { get; set; }

		public string Vendor { get; set; }

		public int? VendorSiteID { get; set; }

		public string VendorSiteNumber { get; set; }

		public object ClassID { get; set; }

		public string Class { get; set; }

		public string AccountNumber { get; set; }

        public WelveVo.Models.WorkOrder.AgreementDetailItemType? ItemType { get; set; }

        public NonStockPartVM Clone()
		{
			return (NonStockPartVM)MemberwiseClone();
		}
	}
}
