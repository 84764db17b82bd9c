/*
 * Generic option item for pick lists, with selection-mode flags, filter links and a few
 * type-specific fields; its text form is Text.
 */
using WelveVo.Models.Agreement;

namespace WelveVo.Models.Common
{
    public class LookupVM
    {
        /// <summary>
        /// Defaults to single-select mode with the other four mode flags false; IsSelected is not
        /// set here and so is also false.
        /// </summary>
        public LookupVM()
        {
            this.IsChild = false;
            this.IsFirstLevel = false;
            this.IsMultiselect = false;
            this.IsParent = false;
            this.IsSingleSelect = true;
        }

        public int Id { get;set;}
        public string OptionID { get; set; }
        public string OptionName { get;set;}
        public string OptionValue { get; set; }
        public string Text { get; set; }
        public string Color { get; set; }
        public int? DepartmentId { get; set; }
        public bool IsFirstLevel { get; set; }
        public bool IsMultiselect { get; set; }
        public bool IsParent { get; set; }
        public bool IsChild { get; set; }
        public bool IsSingleSelect { get; set; }
        public bool IsSelected { get; set; }
        public int FilterId { get; set; }
        public string FilterName { get; set; }
        public string WOTask { get; set; }
        public string SRType { get; set; }
        public AgreementType AgreementType { get; set; }
        public double? TimeInHours { get; set; }
        public int? TypeID { get; set; }

        /// <summary>
        /// Returns Text, which is null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }
    }
}
