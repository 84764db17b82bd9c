/*
 * List row for a part with stock quantities, location text, cost, image and classification. All
 * quantities are plain stored values, and AvalaibleQty is not computed from InStockQty and
 * ReservedQty here, unlike PartDetailVM.Avalaible.
 */
namespace WelveVo.Models.Warehouse {
    public class PartListVM {
        public PartListVM() {

        }

        public int PartID { get; set; }
        public string PartName { get; set; }
        public double InStockQty { get; set; }
        public double ReservedQty { get; set; }
        public double AvalaibleQty { get; set; }
        public int ImageId { get; set; }
        public string ModelNumber { get; set; }
        public string UOM { get; set; }
        public string UOMSale { get; set; }
        public bool? IsActive { get; set; }
        public string LocationName { get; set; }
        public string WarehouseName { get; set; }

        public string PartNumber { get; set; }
        public double QuantityRequired { get; set; }
        public double QuantityReturned { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Nullable here, whereas PartDetailVM.ShowInStore is a plain bool, so copying between them
        /// needs a default for null.
        /// </summary>
        public bool? ShowInStore { get; set; }
        public string ClassName { get; set; }
        public double BackOrderQuantity { get; set; }
        public string CostMethod { get; set; }
        public double? AvgCost { get; set; }
        public bool IsSelected { get; set; }
        public double? TotalAvailableQty { get; set; }
        public string WarehouseLocation { get; set; }
        public bool CollectPartDetail { get; set; }
        public byte[] Image { get; set; }
        public int? DeptID { get; set; }
        public int? ClassID { get; set; }
        public bool? IsKit { get; set; }
    }
}
