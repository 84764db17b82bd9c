/*
 * Holds one class record with account number, sort order and an optional parent class ID.
 */
namespace WelveVo.Models.Common
{
    public class PIClassVM
    {
        /// <summary>
        /// Empty constructor, so ParentClassID and SortOrder start as null.
        /// </summary>
        public PIClassVM()
        {

        }
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string AccountNumber { get; set; }
        public int? SortOrder { get; set; }
        public int DomainID { get; set; }
        public int? ParentClassID { get; set; }
    }
}
