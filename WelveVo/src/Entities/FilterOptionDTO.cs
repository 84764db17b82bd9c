/*
 * Describes one filter per row of FilterOptionDTO: the module it belongs to, a property, type and
 * operator, and whether it is on by default.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("FilterOptionDTO")]
    public class FilterOptionDTO
    {
        public FilterOptionDTO() { }
        [PrimaryKey]
        public int FilterID { get; set; }
        public string ModuleID { get; set; }
        public String Name { get; set; }
        public String Property { get; set; }
        public String Type { get; set; }
        public Boolean DefaultFilter { get; set; }
        public String Operator { get; set; }
    }
}
