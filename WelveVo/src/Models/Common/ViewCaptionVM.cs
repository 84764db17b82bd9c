/*
 * Holds the caption text for one label of a module in one language.
 */
namespace WelveVo.Models.Common
{
    public class ViewCaptionVM
    {
        public int ViewCaptionID { get; set; }
        public string Module { get; set; }
        public string Label { get; set; }
        public string Caption { get; set; }
        public string Language { get; set; }
    }
}
