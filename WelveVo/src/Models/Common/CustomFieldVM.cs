/*
 * Describes a configurable field: its captions, type, length, rules, grid and filter flags and
 * placement, along with its stored values and selectable options. The constructor creates
 * CustomFieldData and CustomFieldOptions empty, so FieldData can read the count without a null
 * check. CustomFieldOptionVM and CustomFieldDataVM are the item types of those lists and point
 * back to their field through FieldID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class CustomFieldVM
    {
        public CustomFieldVM()
        {
            CustomFieldData = new List<CustomFieldDataVM>();
            CustomFieldOptions = new List<CustomFieldOptionVM>();
        }
        public int FieldID { get; set; }
        public string FieldName { get; set; }
        public string LabelCaption { get; set; }
        public string ModifiedCaption { get; set; }
        public string ObjectName { get; set; }
        public string FieldType { get; set; }
        public string FieldDataType { get; set; }
        public int FieldLength { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsEditable { get; set; }
        public bool IsCalculated { get; set; }
        public bool ShowInGrid { get; set; }
        public bool ShowInFilter { get; set; }
        public string CalculationFormula { get; set; }
        public int? SortOrder { get; set; }
        public int DomainID { get; set; }
        public int? DepartmentID { get; set; }
        public bool? IsHidden { get; set; }
        public string Caption { get; set; }
        public int? TaskID { get; set; }
        public int? AssesmentTypeID { get; set; }
        public string DockZone { get; set; }
        
        public List<CustomFieldDataVM> CustomFieldData { get; set; }
        public List<CustomFieldOptionVM> CustomFieldOptions { get; set; }

        /// <summary>
        /// Reads only the first entry of CustomFieldData. With values "A" then "B" it returns "A",
        /// and with an empty list it returns string.Empty. If CustomFieldData is replaced with
        /// null, reading this throws NullReferenceException.
        /// </summary>
        public string FieldData
        {
            get
            {
                if (CustomFieldData.Count > 0)
                {
                    return CustomFieldData[0].FieldValue;
                }
                else
                {
                    return string.Empty;
                }
            }
            // The setter ignores the value, so assigning FieldData changes nothing. To change the
            // stored value, edit CustomFieldData instead.
            set { }
        }

        /// <summary>
        /// Unlike the two lists above, the constructor does not create this list, so it stays null
        /// until assigned.
        /// </summary>
        public List<CustomFieldDataVM> PreviousInspectionCustomFieldData { get; set; }

        public string strStatus { get; set; }
    }

    public class CustomFieldOptionVM
    {
        public CustomFieldOptionVM()
        { }
        public int FieldOptionID { get; set; }
        public int FieldID { get; set; }
        public string FieldOptionValue { get; set; }
        public bool? IsActive { get; set; }

        /// <summary>
        /// Returns the option text, so an option turned into a string shows FieldOptionValue, or
        /// null when that value is unset.
        /// </summary>
        public override string ToString()
        {
            return this.FieldOptionValue;
        }
    }

    public class CustomFieldDataVM
    {
        public CustomFieldDataVM()
        { }
        public int FieldDataID { get; set; }
        public int FieldID { get; set; }
        public int RecordID { get; set; }
        public string FieldValue { get; set; }
        public int DomainID { get; set; }
        public int? InspectionAssetID { get; set; }
    }
}
