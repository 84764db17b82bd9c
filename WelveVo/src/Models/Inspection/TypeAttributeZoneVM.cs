/*
 * Groups a list of custom fields under one zone name of an inspection type, with an optional sort
 * order. CustomFields has no default and stays null until assigned.
 */
using System.Collections.Generic;
using WelveVo.Models.Common;

namespace WelveVo.Models.Inspection
{
    public class TypeAttributeZoneVM
    {
        public string Zone { get; set; }
        public int InspectionTypeID { get; set; }
        public int? SortOrder { get; set; }
        public List<CustomFieldVM> CustomFields { get; set; }
    }
}
