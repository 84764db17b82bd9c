/*
 * Holds one part per row of NonStockPartDTO keyed by PartID, with name, number, manufacturer,
 * model, unit and a cost.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("NonStockPartDTO")]
    public class NonStockPartDTO
    {
        public NonStockPartDTO() { }
        [PrimaryKey]
        public int PartID { get; set; }
        public string PartName { get; set; }
        public string PartNumber { get; set; }
        public string Manufacturer { get; set; }
        public string ModelNumber { get; set; }
        public string UOM { get; set; }
        /// <summary>
        /// Non-nullable double, so an unset cost reads 0.
        /// </summary>
        public double Cost { get; set; }
    }
}
