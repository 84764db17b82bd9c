/*
 * Pairs one warehouse id with one location id; both default to 0.
 */
namespace WelveVo.Models.Warehouse {
    public class PartWarehouseLocation {
        public int WarehouseID { get; set; }
        public int LocationID { get; set; }
    }
}
