/*
 * Maps rows of PILocationDTO keyed by LocationID; each row carries a non-nullable WarehouseID and
 * an optional ParentLocationID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("PILocationDTO")]
    public class PILocationDTO : IDomainEntity
    {
        public PILocationDTO() { }
        [PrimaryKey]
        public int LocationID { get; set; }
		public String LocationName { get; set; }
        public int? ParentLocationID { get; set; }
		public int WarehouseID { get; set; }
		public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
