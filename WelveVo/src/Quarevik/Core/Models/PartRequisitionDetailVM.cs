/*
 * Carries one part-requisition line as a plain property bag: which part, warehouse and location it
 * refers to, its quantities at each stage, its cost, and its flags. Nothing here computes or
 * validates values, so fields such as RemainingQty or TotalRequisitionCost hold only what a caller
 * assigns.
 */
namespace Quarevik.Core.Models
{
    public class PartRequisitionDetailVM
    {
        /// <summary>
        /// Leaves every property at its default: 0 for numbers, false for bools, and null for
        /// strings, arrays and nullables.
        /// </summary>
        public PartRequisitionDetailVM()
        {

        }
        public int PartRequisitionDetailID { get; set; }
        public int PartRequisitionID { get; set; }
        public int PartsDetailID { get; set; }
        /// <summary>
        /// Quantities are doubles, so fractional amounts are allowed; nothing here prevents
        /// negative values or keeps IssuedQty within Quantity.
        /// </summary>
        public double Quantity { get; set; }     
        public string WarehouseName { get; set; }
        public string LocationName { get; set; }
        public int WarehouseID { get; set; }
        public int LocationID { get; set; }
        public string PartName { get; set; }
        public string PartNumber { get; set; }
        public string UOM { get; set; }
        public string UOMSale { get; set; }
        public int PartID { get; set; }
        public double IssuedQty { get; set; }
        public double BackorderQty { get; set; }
        public double QuantityToIssue { get; set; }
        public double QuantityToReturn { get; set; }
        public double AvailableQty { get; set; }
        public double InStockQty { get; set; }
        public bool IsCompleted { get; set; }

        public bool IsRejected { get; set; }
        public string AccountNumber { get; set; }
        public double RemainingQty { get; set; }
        public double QtyReturned { get; set; }
        public double QtyUnPacked { get; set; }
        public double Cost { get; set; }
        /// <summary>
        /// Three states: null stays separate from false.
        /// </summary>
        public bool? IsConsumable { get; set; }

        public bool IsTransactionNotAllowed { get; set; }
        public string WarningMessage { get; set; }
        public bool IsKit { get; set; }

        public string SerialNo { get; set; }
        public int ImageID { get; set; }
        public byte[] Image { get; set; }
        public bool CollectPartDetail { get; set; }

        public string TransactionType { get; set; }

        /// <summary>
        /// is only part of workorders 
        /// used to link with Work order resource id.
        /// </summary>
        public int WOResourceID { get; set; }


        /// <summary>
        /// PickedQty and ReservedQty are double?, so null stays distinct from 0, unlike the other
        /// quantity fields, which default to 0.
        /// </summary>
        public double? PickedQty { get; set; }


        public bool PRFromWO { get; set; }

        public double? ReservedQty { get; set; }

        //asset.
        public string CostMethod { get; set; }
        public string Comments { get; set; }

        public double TotalRequisitionCost { get; set; }
        public double IssueQuantity { get; set; }
    }
}
