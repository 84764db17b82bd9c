/*
 * Plain record of one part receive line: quantity and cost brought into a warehouse location, with
 * receive counts in both UOM and sale UOM. Ids link it to its receive header, a purchase order
 * part and a transaction, and optionally to an issue line and a kit.
 */
using System;

namespace WelveVo.Models.Warehouse {
    public class PartReceiveDetailVM {
        public int PartReceiveDetailID { get; set; }
        public int PartReceiveID { get; set; }
        public string PartReceiveNo { get; set; }
        public string SerialNo { get; set; }
        public string WarehousePartNo { get; set; }
        public double QtyReceived { get; set; }
        public double ReceivedCost { get; set; }
        public double UOMReceiveCount { get; set; }
        public double UOMSaleReceiveCount { get; set; }
        public int ModifiedBy { get; set; }
        public int POPartID { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Nullable, unlike the int link fields beside it, so a receive line need not point to an
        /// issue line.
        /// </summary>
        public int? PartIssueDetailID { get; set; }
        public int TransactionID { get; set; }
        public DateTime ReceiveDate { get; set; }
        public int PartID { get; set; }
        public int LocationID { get; set; }
        public int WarehouseID { get; set; }
        public string AccountNumber { get; set; }
        public string Warehouse { get; set; }
        public string Location { get; set; }
        public double ReceiveCost { get; set; }
        public double IssueCost { get; set; }
        public int? KitID { get; set; }
    }
}
