/*
 * Maps rows of MeterTypeDTO: a meter type name with nullable IsHigher, SortOrder and IsActive
 * values, plus a DomainID.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("MeterTypeDTO")]
    public class MeterTypeDTO
    {
        public MeterTypeDTO() { }
        [PrimaryKey]
        public int MeterTypeID { get; set; }
        public string MeterType { get; set; }
        public bool? IsHigher { get; set; }
        public int? SortOrder { get; set; }
        public bool? IsActive { get; set; }
        public int DomainID { get; set; }
    }
}
