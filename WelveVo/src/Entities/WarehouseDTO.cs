/*
 * Maps rows of WarehouseDTO keyed by WarehouseID: name, account number, a non-nullable DomainID,
 * and nullable contact, address, sort order and ShowInStore.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("WarehouseDTO")]
    public class WarehouseDTO:IDomainEntity
    {
        public WarehouseDTO() { }
        [PrimaryKey]
        public int WarehouseID { get; set; }
		public String WarehouseName { get; set; }
        public int? Contact { get; set; }
        public int? AddressID { get; set; }
        public int? SortOrder { get; set; }
        public string AccountNumber { get; set; }
		public int DomainID { get; set; }
        public bool? ShowInStore { get; set; }
    }
}
