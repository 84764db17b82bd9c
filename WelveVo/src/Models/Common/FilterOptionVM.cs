/*
 * Describes one filter option for a module: target property, type, operator and a default flag.
 */
namespace WelveVo.Models.Common
{
    public class FilterOptionVM
    {
        public int FilterID { get; set; }
        public string ModuleID { get; set; }
        public string Name { get; set; }
        public string Property { get; set; }
        public string Type { get; set; }
        public bool DefaultFilter { get; set; }
        public string Operator { get; set; }
    }
}
