/*
 * Plain record of one part issue line: quantity, cost, date, returned quantity, warehouse and
 * location, plus ids tying it to its issue header and to a receive detail line.
 */
using System;

namespace WelveVo.Models.Warehouse {
    public class PartIssueDetailVM {
        public int PartIssueDetailID { get; set; }
        public int PartIssueID { get; set; }
        public string PartIssueNo { get; set; }
        public string SerialNo { get; set; }
        public string WarehousePartNo { get; set; }
        public double QtyIssued { get; set; }
        public double IssueCost { get; set; }
        public int PartReceiveDetailID { get; set; }
        public int ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int PartID { get; set; }
        public int LocationID { get; set; }
        public int WarehouseID { get; set; }
        /// <summary>
        /// Location and Warehouse exist alongside LocationName and WarehouseName as separate
        /// strings; nothing here keeps them in step.
        /// </summary>
        public string Location { get; set; }
        public string Warehouse { get; set; }
        public double QtyReturned { get; set; }
        public string AccountNumber { get; set; }
        public DateTime IssueDate { get; set; }
        public string WarehouseName { get; set; }
        public string LocationName { get; set; }
    }
}
