/*
 * Describes one field of a layer: its name, type, alias, editability and an optional length.
 */
namespace WelveVo.Models.GIS
{
    public class DisplayFieldVM
    {
        public string name { get; set; }
        public string type { get; set; }
        public string alias { get; set; }
        public bool allowedit { get; set; }
        public int? length { get; set; }
    }
}
