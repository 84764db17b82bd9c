/*
 * Holds one caption per row of ViewCaptionDTO, keyed by ViewCaptionID, for a module, label and
 * language.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("ViewCaptionDTO")]
    public class ViewCaptionDTO
    {
        [PrimaryKey]
        public int ViewCaptionID { get; set; }
        public string Module { get ; set; }
        public string Label { get ; set; }
        public string Caption { get ; set; }
        public string Language { get ; set; }
    }
}
