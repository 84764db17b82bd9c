/*
 * Holds per-language caption and validation settings for one entity field per row: a required
 * flag, length bounds, a pattern, and a message string for each check.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("EntityCaptionDTO")]
    public class EntityCaptionDTO
    {
        [PrimaryKey]
        public int EntityCaptionID { get ; set; }
        public string Entity { get ; set; }
        public string Field { get ; set; }
        public string Caption { get ; set; }
        public string Language { get ; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// Non-nullable ints, so bounds that were never set read as 0.
        /// </summary>
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        /// <summary>
        /// Stored as text; nothing in this class compiles or checks it.
        /// </summary>
        public string Regex { get ; set; }
        public string IsRequiredMsg { get ; set; }
        public string MinLengthMsg { get; set; }
        public string MaxLengthMsg { get ; set; }
        public string RegexMsg { get ; set; }
        public string CustomValMsg { get; set; }
        public string FieldType { get; set; }
        public string FieldTypeMsg { get; set; }
    }
}
