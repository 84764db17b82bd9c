/*
 * Holds one category record as settable properties, with nothing computed in the class.
 */
namespace WelveVo.Models.Common
{
    public class CategoryVM
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Nullable, so a category may carry no parent ID.
        /// </summary>
        public int? ParentCategoryID { get; set; }
        public int Level { get; set; }
        public string treepath { get; set; }
        public int DomainID { get; set; }
    }
}
