/*
 * Asset class definition with an optional parent class, life values and inflation. Only PMRequired
 * is a non-nullable flag, so for ShowParentUDF unset differs from false.
 */
namespace WelveVo.Models.Common
{
    public class ClassVM
    {
        public ClassVM()
        {
        }

        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public int? ParentClassID { get; set; }
        public bool? ShowParentUDF { get; set; }
        public int? DomainID { get; set; }
        public int? UsefulLife { get; set; }
        public int? FinancialLife { get; set; }
        public double? InflationValue { get; set; }
        public bool PMRequired { get; set; }
    }
}
