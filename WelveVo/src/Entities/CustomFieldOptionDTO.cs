/*
 * Holds one option value per row of CustomFieldOptionDTO, tied to a field by FieldID; IsActive may
 * be null.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("CustomFieldOptionDTO")]
    public class CustomFieldOptionDTO
    {
        [PrimaryKey]
        public int FieldOptionID { get; set; }
        public int FieldID { get; set; }
        public string FieldOptionValue { get; set; }
        public bool? IsActive { get; set; }

        public CustomFieldOptionDTO() { }
    }
}
