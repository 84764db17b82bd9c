/*
 * Stock record for one part at one warehouse location, with part catalogue data copied alongside,
 * issue and receive histories, and a computed available quantity. Avalaible prefers the stored
 * AvailQty and otherwise derives stock minus reservations, floored at zero. Clone gives a shallow
 * copy for working on a duplicate.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Warehouse {
    public class PartDetailVM {
        public PartDetailVM() {
            // Only IssueDetails gets an empty list; ReceiveDetails stays null until assigned.
            IssueDetails = new List<PartIssueDetailVM>();
        }

        public int PartsDetailID { get; set; }
        public int PartID { get; set; }
        public int WarehouseID { get; set; }
        public int LocationID { get; set; }
        public double? InStockQty { get; set; }
        public double ReservedQty { get; set; }
        public double? AvailQty { get; set; }

        /// <summary>
        /// When AvailQty is null, it computes InStockQty minus ReservedQty floored at 0: 5 in stock
        /// with 8 reserved gives 0, and 10 with 4 gives 6. If InStockQty is also null, the
        /// difference is null, the comparison is false, and null is returned.
        /// </summary>
        public double? Avalaible {
            get {
                if (AvailQty != null) {
                    return AvailQty;
                }
                else {
                    if ((InStockQty - ReservedQty) < 0)
                        return 0;
                    else
                        return InStockQty - ReservedQty;
                }
            }
        }

        public bool? IsActive { get; set; }
        public string LocationName { get; set; }
        public string WarehouseName { get; set; }
        public string PartName { get; set; }
        public string PartNumber { get; set; }
        public string CostMethod { get; set; }
        public double? AvgCost { get; set; }
        public string Manufacturer { get; set; }
        public string ModelNumber { get; set; }
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string UOM { get; set; }
        public string UOMSale { get; set; }
        public double PartCost { get; set; }
        public double? MinQty { get; set; }
        public double? MaxQty { get; set; }
        public double? ReorderQty { get; set; }
        public string AccountNo { get; set; }
        public bool CollectPartDetail { get; set; }
        public bool? IsKit { get; set; }
        public bool ShowInStore { get; set; }
        public bool IsSelected { get; set; }

        public double EstimatedUnits { get; set; }
        public double ActualUnits { get; set; }

        public List<PartIssueDetailVM> IssueDetails { get; set; }
        public List<PartReceiveDetailVM> ReceiveDetails { get; set; }
        public bool? IsConsumable { get; set; }
        public int ImageId { get; set; }
        public byte[] Image { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the IssueDetails and ReceiveDetails lists
        /// and the Image array with the original, so changing their contents affects both.
        /// </summary>
        public PartDetailVM Clone() {
            return (PartDetailVM)MemberwiseClone();
        }
    }
}
