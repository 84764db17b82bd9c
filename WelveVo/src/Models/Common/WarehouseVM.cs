/*
 * Holds one warehouse with contact and address IDs, sort order, account number and a ShowInStore
 * flag.
 */
namespace WelveVo.Models.Common
{
    public class WarehouseVM
    {
        public int WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public int? Contact { get; set; }
        public int? AddressID { get; set; }
        public int? SortOrder { get; set; }
        public string AccountNumber { get; set; }
        public int DomainID { get; set; }
        public bool? ShowInStore { get; set; }
    }
}
