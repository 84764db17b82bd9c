/*
 * Maps pay type rows keyed by PayTypeMasterID, with module, name, nullable flags and a BLOB
 * column.
 */
using SQLite;

namespace WelveVo.Entities
{
    /// <summary>
    /// The table name differs from the class name, so hand-written SQL must use PayTypeDTO.
    /// </summary>
    [Table("PayTypeDTO")]
    public class PayTypeMasterDTO
    {
        public PayTypeMasterDTO() { }
        [PrimaryKey]
        public int PayTypeMasterID { get; set; }
        public string PayTypeModule { get; set; }
        public string PayType { get; set; }
        public bool? IsDefault { get; set; }
        public int? DomainID { get; set; }
        public int? SortOrder { get; set; }
        public byte[] PayTypeMaster { get; set; }
    }
}
