/*
 * Carries the editable header fields of an inspection, which InspectionVM.UpdateBasicInfo copies
 * onto a full inspection. The date is text, parsed there with the invariant culture. Asset and
 * InspectionAssets are handed over as the same objects, not copies.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Inspection
{
    public class InspectionBasicInfoVM
    {
        public int InspectionID { get; set; }
        public string InspectionNumber { get; set; }
        public int AssetID { get; set; }
        public string AssetName { get; set; }
        public string InspectionStatus { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// SupervisorID fills InspectionVM.Supervisor, this Supervisor text fills SupervisorName,
        /// and LeadWorkerName fills InspectionVM.Employee.
        /// </summary>
        public int? SupervisorID { get; set; }
        public string Supervisor { get; set; }
        public int InspectionTypeID { get; set; }
        public string InspectionDate { get; set; }
        public int? AssignedTo { get; set; }
        public string LeadWorkerName { get; set; }
        public string InspectionTypeName { get; set; }
        public string Comments { get; set; }

        public CommonAssetVM Asset { get; set; }
        public bool IsFlushing { get; set; }

        public List<InspectionAssetVM> InspectionAssets { get; set; }
    }
}
