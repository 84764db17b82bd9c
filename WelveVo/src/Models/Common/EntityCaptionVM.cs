/*
 * Holds the caption and validation settings for one field of one entity in one language.
 */
namespace WelveVo.Models.Common
{
    public class EntityCaptionVM
    {
        public int EntityCaptionID { get; set; }
        public string Entity { get; set; }
        public string Field { get; set; }
        public string Caption { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Each rule here (required, minimum and maximum length, regex, field type) has a matching
        /// message string beside it.
        /// </summary>
        public bool IsRequired { get; set; }
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
        public string Regex { get; set; }
        public string IsRequiredMsg { get; set; }
        public string MinLengthMsg { get; set; }
        public string MaxLengthMsg { get; set; }
        public string RegexMsg { get; set; }
        /// <summary>
        /// Has no matching rule field of its own in this class.
        /// </summary>
        public string CustomValMsg { get; set; }
        public string FieldType { get; set; }
        public string FieldTypeMsg { get; set; }
    }
}
