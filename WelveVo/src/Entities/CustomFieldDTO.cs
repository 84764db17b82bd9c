/*
 * Describes one configurable field per row of the CustomFieldDTO table: its names and captions,
 * type, length, flags for entry and display, and an optional formula. Rows are keyed by FieldID,
 * and CustomFieldOptionDTO carries a FieldID column of the same name.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("CustomFieldDTO")]
    public class CustomFieldDTO : IDomainEntity
    {
        [PrimaryKey]
        public int FieldID { get; set; }
        public string FieldName { get; set; }
        public string LabelCaption { get; set; }
        public string Caption { get; set; }
        public string ModifiedCaption { get; set; }
        public string ObjectName { get; set; }
        public string FieldType { get; set; }
        public string FieldDataType { get; set; }
        /// <summary>
        /// A plain int, so a field whose length was never set reads as 0.
        /// </summary>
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
        public Boolean? IsHidden { get; set; }
        public int? TaskID { get; set; }
        public int? AssesmentTypeID { get; set; }
        public string DockZone { get; set; }
        /// <summary>
        /// SQLite-net names columns after properties, so renaming this one changes the column it
        /// reads and writes.
        /// </summary>
        public string strStatus { get; set; }

        public CustomFieldDTO() { }
    }
}
