/*
 * Holds one zone record with its label, dock position, sort order and the custom-field list it
 * groups.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class ClassAttributeZoneVM
    {
        public string ZoneLabel { get; set; }
        public string DockZone { get; set; }
        public int ClassID { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<CustomFieldVM> CustomFields { get; set; }
        public int DomainID { get; set; }
        public int ClassAttributeZoneID { get; set; }
        public bool ShowParentUDF { get; set; }
    }
}
