/*
 * Holds one conversion per row: from and to unit strings and a single-precision float ConvValue,
 * good to about seven significant digits.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("UOMConvertDTO")]
   public class UOMConvertDTO
    {
        [PrimaryKey]
        public int UOMConvID { get; set; }
        public string ConvFrom { get; set; }
        public string ConvTo { get; set; }
        public float ConvValue { get; set; }

        public UOMConvertDTO() { }
    }
}
