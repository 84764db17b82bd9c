/*
 * Maps one address per row of MasterAddressDTO, keyed by MasterAddressID, with city, zip and a
 * MiscInfo string.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("MasterAddressDTO")]
    public class MasterAddressDTO : IDomainEntity
    {
        public MasterAddressDTO() { }
        [PrimaryKey]
        public int MasterAddressID { get; set; }
        public String Address { get; set; }
        public int DomainID { get; set; }
        public String City { get; set; }
        public String Zip { get; set; }
        public String MiscInfo { get; set; }
    }
}
