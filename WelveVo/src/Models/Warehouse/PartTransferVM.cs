/*
 * Request to move quantity of one stock record, PartsDetailId, to another warehouse and location,
 * carrying the receive and issue lines and the collected serial or warehouse numbers involved. No
 * collection is initialized, so each is null unless set.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Warehouse {
    public class PartTransferVM {
        public string Category { get; set; }
        public double AvailableQty { get; set; }
        public string Warehouse { get; set; }
        public int EmployeeID { get; set; }
        public double TransferQty { get; set; }
        public string Location { get; set; }
        public int TransferWarehouseId { get; set; }
        public int TransferLocationId { get; set; }
        public int PartsDetailId { get; set; }
        public string AccountNumber { get; set; }

        public ICollection<PartReceiveDetailVM> PartReceiveDetail { get; set; }
        public ICollection<PartIssueDetailVM> PartsIssueDetail { get; set; }
        public List<CollectPartDTO> CollectPartList { get; set; }
    }
}
