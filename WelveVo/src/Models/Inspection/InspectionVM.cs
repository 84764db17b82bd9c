/*
 * Holds a full inspection: header fields, type, primary asset, attribute zones with their custom
 * fields, work orders, comments and the inspection assets, plus result fields such as an error
 * message, last inserted ID and updated number. The constructor creates empty zone, work order,
 * comment and asset lists so they can be enumerated at once; InspectionType and Asset start null.
 * UpdateBasicInfo copies header fields from an InspectionBasicInfoVM in place and returns the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WelveVo.Entities;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Models.Inspection
{
    public class InspectionVM : IQueueEntity
    {
        public InspectionVM()
        {
            AttributeZones = new List<TypeAttributeZoneVM>();
            WorkOrders = new List<WorkOrderListVM>();
            CommentsVM = new List<CommentsVM>();
            InspectionAssets = new List<InspectionAssetVM>();
        }

        /// <summary>
        /// ID and InspectionID are separate properties, and UpdateBasicInfo sets neither.
        /// </summary>
        public int ID { get; set; }

        public int InspectionID { get; set; }
        public string InspectionNumber { get; set; }
        public string InspectionTypeName { get; set; }
        public int InspectionTypeID { get; set; }
        public int AssetID { get; set; }
        public string AssetName { get; set; }
        public int DomainID { get; set; }
        public DateTime? InspectionDate { get; set; }
        public string Comments { get; set; }
        public int? AssignedTo { get; set; }
        public string LeadWorkerName { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Employee { get; set; }
        public string InspectionStatus { get; set; }
        public string InspectionStatusInitial { get; set; }
        public int? Supervisor { get; set; }
        public string SupervisorName { get; set; }
        public int? DepartmentID { get; set; }
        public InspectionTypeVM InspectionType { get; set; }
        public CommonAssetVM Asset { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }
        public string ParentDivision { get; set; }
        public string Division { get; set; }
        public string ParentDepartment { get; set; }
        public int? ParentDepartmentID { get; set; }
        public string InspectionStatusColor { get; set; }

        public IEnumerable<TypeAttributeZoneVM> AttributeZones { get; set; }
        public IEnumerable<WorkOrderListVM> WorkOrders { get; set; }
        public IEnumerable<WelveVo.Models.Common.CommentsVM> CommentsVM { get; set; }
        public List<InspectionAssetVM> InspectionAssets { get; set; }

        /// <summary>
        /// Makes nineteen assignments. ID, InspectionID, DomainID, DepartmentID, ModifiedBy,
        /// ModifiedDate, status colour and initial, InspectionType, parent department fields,
        /// zones, work orders and comments keep their current values.
        /// </summary>
        public InspectionVM UpdateBasicInfo(InspectionBasicInfoVM inspectionInfoVM)
        {
            this.AssetID = inspectionInfoVM.AssetID;
            // Asset and, further down, InspectionAssets are assigned by reference, so later
            // changes through either object show in both. A null source list replaces the empty
            // list the constructor made, leaving InspectionAssets null.
            this.Asset = inspectionInfoVM.Asset;
            this.AssetName = inspectionInfoVM.AssetName;
            this.AssignedTo = inspectionInfoVM.AssignedTo;
            // The source's LeadWorkerName fills Employee, while this instance's own LeadWorkerName
            // property is left as it was.
            this.Employee = inspectionInfoVM.LeadWorkerName;
            // Only a null or empty string gives a null date. Any other text is parsed with the invariant
            // culture, so "03/04/2024" reads as March 4 on every device locale, and text that
            // cannot be parsed throws FormatException.
            this.InspectionDate = string.IsNullOrEmpty(inspectionInfoVM.InspectionDate)? null : (DateTime?)Convert.ToDateTime(inspectionInfoVM.InspectionDate, CultureInfo.InvariantCulture);
            this.InspectionStatus =  inspectionInfoVM.InspectionStatus;
            this.InspectionTypeID = inspectionInfoVM.InspectionTypeID;
            this.InspectionTypeName = inspectionInfoVM.InspectionTypeName;
            this.ParentDivisionID = inspectionInfoVM.ParentDivisionID;
            this.ParentDivision = inspectionInfoVM.ParentDivision;
            this.DivisionID = inspectionInfoVM.DivisionID;
            this.Division = inspectionInfoVM.Division;
            // The names swap roles: the source's SupervisorID fills Supervisor, and its Supervisor
            // text fills SupervisorName.
            this.Supervisor = inspectionInfoVM.SupervisorID;
            this.SupervisorName = inspectionInfoVM.Supervisor;
            this.InspectionNumber = inspectionInfoVM.InspectionNumber;
            this.IsFlushing = inspectionInfoVM.IsFlushing;
            this.InspectionAssets = inspectionInfoVM.InspectionAssets;
            this.Comments = inspectionInfoVM.Comments;
            return this;
        }

        /// <summary>
        /// ErrorMessage, IsNumberUpdated, LastInsertedID and UpdatedNumber are plain result slots
        /// that nothing in this class sets.
        /// </summary>
        public string ErrorMessage { get; set; }
        public bool IsNumberUpdated { get; set; }
        public int LastInsertedID { get; set; }
        public string UpdatedNumber { get; set; }
        public bool IsFlushing { get; set; }
    }
}
