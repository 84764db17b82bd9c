/*
 * Defines one custom field of an inspection type: name, captions, field and attribute data types,
 * length, mandatory and editable flags, zone and sort order. It also has MinValue and MaxValue
 * bounds stored as text, and a validate flag. Its options and a list of InspectionZoneVM entries
 * have no defaults and stay null until assigned. Nothing here checks values against the bounds.
 */
using System;
using System.Collections.Generic;

namespace WelveVo.Models.Inspection
{
    public class InspectionCustomFieldVM
    {
        public int InspectionFieldID { get; set; }
        public string InspectionFieldName { get; set; }
        public string LabelCaption { get; set; }
        public string ModifiedCaption { get; set; }
        public int InspectionTypeID { get; set; }
        public string FieldType { get; set; }
        public string FieldDataType { get; set; }
        public string AttributeDataType { get; set; }
        public int FieldLength { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsEditable { get; set; }
        public string Zone { get; set; }
        public int? SortOrder { get; set; }
        public bool? IsHidden { get; set; }
        public int DomainID { get; set; }
        public int ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int? AttributeSize { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public bool? IsValidate { get; set; }
        public int? InspectionFieldZoneID { get; set; }

        public List<InsCustomFieldOptionVM> InsCustomFieldOptions { get; set; }

        public List<InspectionZoneVM> InspectionZones { get; set; }

    }
}
