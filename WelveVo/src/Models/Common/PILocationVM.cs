/*
 * Holds one location inside a warehouse, with an optional parent location and sort order.
 */
namespace WelveVo.Models.Common
{
    public class PILocationVM
    {
        /// <summary>
        /// Empty constructor; nothing is initialised.
        /// </summary>
        public PILocationVM()
        {

        }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public int WarehouseID { get; set; }
        public int? ParentLocationID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
