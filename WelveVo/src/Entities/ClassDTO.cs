/*
 * Maps rows of the ClassDTO table to objects; the nullable columns stay null when a row has no
 * value, while PMRequired falls back to false.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ClassDTO")]
    public class ClassDTO
    {
        public ClassDTO() { }
        [PrimaryKey]
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public int? ParentClassID { get; set; }
        public Boolean? ShowParentUDF { get; set; }
        public int? DomainID { get; set; }
        public int? UsefulLife { get; set; }
        public int? FinancialLife { get; set; }
        public double? InflationValue { get; set; }
        public bool PMRequired { get; set; }
    }
}
