/*
 * Inventory adjustment for one stock record: new, updated and difference quantities, cost
 * difference, adjustment type and account, with the receive and issue lines and collected part
 * numbers involved. Its collections are not initialized and stay null unless set.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Warehouse {
    public class UpdateInventoryVM {
        public int PartsDetailId { get; set; }
        public double UpdatedQty { get; set; }
        public double DifferenceQty { get; set; }
        public double NewQty { get; set; }
        public double CostDifference { get; set; }
        public string AdjustmentType { get; set; }
        public string AccountNumber { get; set; }
        public string Comments { get; set; }
        public ICollection<PartReceiveDetailVM> PartReceiveDetail { get; set; }
        public ICollection<PartIssueDetailVM> PartsIssueDetail { get; set; }
        public List<CollectPartDTO> CollectPartList { get; set; }
    }
}
