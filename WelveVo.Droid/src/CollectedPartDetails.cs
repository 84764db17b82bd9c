using WelveVo.Models.Warehouse;

namespace WelveVo.Droid
{
    /// <summary>
    /// What CollectPartsDetailFragment needs to collect serial and warehouse part numbers for a
    /// part transaction. It travels as JSON in the fragment's arguments under "collectedParts".
    /// </summary>
    public class CollectedPartDetails
    {
        /// <summary>Title shown in the collapsing toolbar.</summary>
        public string Title { get; set; }
        /// <summary>
        /// True when the screen was opened on its own; the entries are then not handed back to a
        /// PartActivity host.
        /// </summary>
        public bool IsModal { get; set; }
        /// <summary>The part and any issue details already collected for it.</summary>
        public PartDetailVM PartDetails { get; set; }
        public int PartID { get; set; }
        public int PartsDetailID { get; set; }
        /// <summary>"PAdj" (receive), "NAdj" (issue), "WO" (issue to a work order), "Transfer" or "Return".</summary>
        public string TransactionType { get; set; }
        /// <summary>The work order, for returns from a work order.</summary>
        public int WOID { get; set; }
        /// <summary>How many entry rows to build: one per unit of the transaction.</summary>
        public int numberOfRows { get; set; }
    }
}
