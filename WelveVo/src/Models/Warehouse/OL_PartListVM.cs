/*
 * Flat row combining a part's catalogue fields with one stock record's warehouse, location,
 * available quantity and average cost, so one instance describes the part at the single place
 * identified by PDetailsID, WareID and LocID.
 */
namespace WelveVo.Models.Warehouse {
    public class OL_PartListVM {
        public OL_PartListVM() {
        }
        public int PartID { get; set; }
        public string PNumber { get; set; }
        public string PName { get; set; }
        public string UOMSale { get; set; }
        public string WareLoc { get; set; }
        public bool IsActive { get; set; }
        public int? ClassID { get; set; }
        public string CName { get; set; }
        public int? DeptID { get; set; }
        public int DomainID { get; set; }
        public double AvailQty { get; set; }

        /// <summary>
        /// These ids are non-nullable, so a row built without stock details carries 0 in each.
        /// </summary>
        public int PDetailsID { get; set; }
        public int WareID { get; set; }
        public string WareName { get; set; }
        public int LocID { get; set; }
        public string LocName { get; set; }
        public double AvgCost { get; set; }
        public bool IsKit { get; set; }
        public bool CollectPartDetail { get; set; }
        public string UOM { get; set; }
    }
}
