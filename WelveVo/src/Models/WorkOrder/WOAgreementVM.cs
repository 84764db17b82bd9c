/*
 * Describes one resource line of a work order drawn against an agreement. It holds resource type
 * and ID, estimated and actual units, unit cost, UOM, total cost, date, agreement identity, item
 * text, requisition links, original estimate, agreement balance and an access flag. Clone returns
 * a shallow copy.
 */
using System;

namespace WelveVo.Models.WorkOrder
{
    public class WOAgreementVM
    {
        public WOAgreementVM()
        { }

        public int WOResourceID { get; set; }
        public int WOID { get; set; }
        public string ResourceType { get; set; }
        public int ResourceID { get; set; }
        public double? EstimatedUnits { get; set; }
        public double? Units { get; set; }
        public double? UnitCost { get; set; }
        public string UOM { get; set; }
        public double? TotalCost { get; set; }
        public DateTime? ResourceDate { get; set; }
        public string Comments { get; set; }

        public int AgreementID { get; set; }
        public string AgreementType { get; set; }
        public string AgreementNumber { get; set; }

        public string ItemTypeString { get; set; }
        public string ItemDescription { get; set; }

        public int? PartRequisitionID { get; set; }
        public int? PartRequisitionDetailID { get; set; }

        public double? OriginalEstimatedUnits { get; set; }
        public double AgreementBalance { get; set; }

        public bool HasAccess { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, and all fields are value types or immutable strings,
        /// so the copy can be edited without touching the original. TotalCost is stored as given,
        /// not computed from Units and UnitCost.
        /// </summary>
        public WOAgreementVM Clone()
        {
            return (WOAgreementVM)this.MemberwiseClone();
        }
    }
}
