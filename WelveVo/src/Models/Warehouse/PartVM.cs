/*
 * Part model for create and edit screens, with stock totals, location lists, department hierarchy
 * and related work orders, purchase orders, comments and custom fields. Small companion view
 * models cover work order and purchase order links, basic edit input, requisitions and non-stock
 * parts. UpdatePart is the only method: it copies the editable fields of a PartBasicInfo onto an
 * existing PartVM in place and returns that same instance. The constructor gives the collection
 * members empty values so views can enumerate them without null checks, but LocationID and
 * WarehouseLocation are left null.
 */
using System;
using System.Collections.Generic;
using WelveVo.Models.Common;

namespace WelveVo.Models.Warehouse {
    public class PartVM {
        public PartVM() {
            // Each collection starts empty, not null; assigning null later through a setter
            // removes that guarantee.
            CustomFields = new List<CustomFieldVM>();
            PartsDetail = new List<PartDetailVM>();
            WorkOrders = new List<PartWOVM>();
            PurchaseOrders = new List<PartPOVM>();
            CommentsVM = new List<WelveVo.Models.Common.CommentsVM>();
            PurchaseOrders = new List<PartPOVM>();
            // Zero-length, so Image.Length is 0 rather than throwing when no image has been
            // loaded.
            Image = new byte[0];
        }

        /// <summary>
        /// ID and PartID are separate, and UpdatePart sets neither.
        /// </summary>
        public int ID { get; set; }
        public int PartID { get; set; }
        public string PartName { get; set; }
        public int DomainID { get; set; }
        /// <summary>
        /// InStockQty, ReservedQty and AvalaibleQty are stored values; nothing in this class
        /// derives one from the others.
        /// </summary>
        public double InStockQty { get; set; }
        public double ReservedQty { get; set; }
        public double AvalaibleQty { get; set; }
        public int ImageId { get; set; }
        public string ModelNumber { get; set; }
        public string UOM { get; set; }
        public string UOMSale { get; set; }
        /// <summary>
        /// Typed as ICollection but initialized with a List of PartDetailVM.
        /// </summary>
        public ICollection<PartDetailVM> PartsDetail { get; set; }
        public bool IsActive { get; set; }
        public string LocationName { get; set; }
        public string WarehouseName { get; set; }
        
        public int? DepartmentID { get; set; }
        /// <summary>
        /// UpdatePart writes only DepartmentID, so DivisionID and ParentDivisionID on this part
        /// keep their old values after an edit.
        /// </summary>
        public int? DivisionID { get; set; }
        public int? ParentDivisionID { get; set; }
        public string Department { get; set; }
        public string ParentDivision { get; set; }
        public string Division { get; set; }
        
        public int? ClassID { get; set; }
        public string PartNumber { get; set; }
        public double QuantityRequired { get; set; }
        public double QuantityReturned { get; set; }
        public string Manufacturer { get; set; }
        public bool IsKit { get; set; }
        public string ClassName { get; set; }
        public string PartDescription { get; set; }
        public double BackOrderQuantity { get; set; }
        public string CostMethod { get; set; }
        public int WarehouseID { get; set; }
        /// <summary>
        /// Neither LocationID nor WarehouseLocation is set by the constructor, so both are null
        /// until assigned.
        /// </summary>
        public List<int> LocationID { get; set; }
        public double? AvgCost { get; set; }
        public bool IsSelected { get; set; }
        public double? TotalAvailableQty { get; set; }
        public List<string> WarehouseLocation { get; set; }
        public bool CollectPartDetail { get; set; }
        public bool EnableUOM { get; set; }
        public string ScanCodeNo { get; set; }
        public byte[] Image { get; set; }

        public List<CustomFieldVM> CustomFields { get; set; }
        public IEnumerable<PartWOVM> WorkOrders { get; set; }
        public IEnumerable<PartPOVM> PurchaseOrders { get; set; }
        public IEnumerable<CommentsVM> CommentsVM { get; set; }
        public bool? IsConsumable { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsNumberUpdated { get; set; }
        public bool? IsObsolete { get; set; }

        /// <summary>
        /// Copies the editable fields from editVM onto this instance and returns this, so the
        /// result is the same object, not a copy. IsActive, DomainID, PartID and ClassName in
        /// editVM are not copied. Quantities, collections, Image and flags such as IsConsumable on
        /// this part keep their values. ClassID goes from int to int?, so an unset ClassID arrives
        /// as 0, not null. A null editVM throws NullReferenceException before any field is changed.
        /// </summary>
        public PartVM UpdatePart(PartBasicInfo editVM) {
            PartName = editVM.PartName;
            PartNumber = editVM.PartNumber;
            AvgCost = editVM.AvgCost;
            CostMethod = editVM.CostMethod;
            ClassID = editVM.ClassID;
            // DivisionID is used when set, falling back to ParentDivisionID, then DepartmentID.
            DepartmentID = editVM.DivisionID ?? editVM.ParentDivisionID ?? editVM.DepartmentID;
            ModelNumber = editVM.ModelNumber;
            Manufacturer = editVM.Manufacturer;
            UOM = editVM.UOM;
            UOMSale = editVM.UOMSale;
            IsKit = editVM.IsKit;
            CollectPartDetail = editVM.CollectPartDetail;
            PartDescription = editVM.PartDescription;
            ScanCodeNo = editVM.ScanCodeNo;
            return this;
        }
    }

    /// <summary>
    /// Link row for a work order tied to the part by PartID, with status and priority colour
    /// strings for display.
    /// </summary>
    public class PartWOVM {
        public int PartID { get; set; }
        public int WOID { get; set; }
        public string WONumber { get; set; }
        /// <summary>
        /// RequestedBy holds the nullable id, and Requester holds the display name.
        /// </summary>
        public int? RequestedBy { get; set; }
        public string Requester { get; set; }
        public int? DepartmentID { get; set; }
        public string Department { get; set; }
        public DateTime? WODate { get; set; }
        public string WOStatus { get; set; }
        public string WOPriority { get; set; }
        public string WOType { get; set; }
        public string WOTask { get; set; }
        public int DomainID { get; set; }
        public string WOPriorityColor { get; set; }
        public string WOStatusColor { get; set; }
    }

    /// <summary>
    /// Link row for a purchase order tied to the part by PartID, with vendor and colour strings for
    /// status and priority.
    /// </summary>
    public class PartPOVM {
        public int PartID { get; set; }
        public int POID { get; set; }
        public string PONumber { get; set; }
        public string VendorName { get; set; }
        public DateTime? PODate { get; set; }
        public string POStatus { get; set; }
        public string POPriority { get; set; }
        public int DomainID { get; set; }
        public string POPriorityColor { get; set; }
        public string POStatusColor { get; set; }
    }

    /// <summary>
    /// Edit input read by PartVM.UpdatePart. ClassID is a non-nullable int here, and three
    /// department-level ids are passed so UpdatePart can choose the most specific one.
    /// </summary>
    public class PartBasicInfo {
        public int PartID { get; set; }
        public string PartName { get; set; }
        public int DomainID { get; set; }
        public string ModelNumber { get; set; }
        public string PartDescription { get; set; }
        public string UOM { get; set; }
        public string UOMSale { get; set; }
        public bool IsActive { get; set; }
        public int? DepartmentID { get; set; }
        public int? DivisionID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string PartNumber { get; set; }
        public string Manufacturer { get; set; }
        public bool IsKit { get; set; }
        public string CostMethod { get; set; }
        public double? AvgCost { get; set; }
        public bool CollectPartDetail { get; set; }
        public string ScanCodeNo { get; set; }
    }

    /// <summary>
    /// Carries a rejection comment for the one part requisition identified by PartRequisitionID.
    /// </summary>
    public class PRStatusComment {
        public int PartRequisitionID { get; set; }
        public string RejectComment { get; set; }
    }

    /// <summary>
    /// Work order summary attached to a requisition through PartRequisitionVM.WODetails; WODate is
    /// nullable.
    /// </summary>
    public class PRWODetailVM {
        public int WOID { get; set; }
        public string WONumber { get; set; }
        public string WOTaskName { get; set; }
        public string WOStatus { get; set; }
        public string WOIncompleteAsset { get; set; }
        public DateTime? WODate { get; set; }
        public string WODescription { get; set; }
        public string WOTypeName { get; set; }
        public string SupervisorName { get; set; }
        public string LeadName { get; set; }
    }

    /// <summary>
    /// Requisition header with status, approval permission flags, totals and its detail lines. The
    /// detail lines use a PartRequisitionDetailVM type from the Quarevik.Core.Models namespace
    /// rather than one from this namespace.
    /// </summary>
    public class PartRequisitionVM {
        public int PartRequisitionID { get; set; }
        public string PartRequisitionNumber { get; set; }
        public int EmployeeID { get; set; }
        public int? DepartmentID { get; set; }
        public int? WarehouseID { get; set; }
        public string Status { get; set; }
        public string StatusString { get; set; }
        public bool IsSubmitted { get; set; }
        public string EmployeeName { get; set; }
        public string Priority { get; set; }
        /// <summary>
        /// DateNeeded and DateRequested are non-nullable, so an unset value is DateTime.MinValue,
        /// while StatusChangeDate is nullable.
        /// </summary>
        public DateTime DateNeeded { get; set; }
        public string PRType { get; set; }
        public string Department { get; set; }
        public string AccountNumber { get; set; }
        public string AccountNumberText { get; set; }
        public string Warehouse { get; set; }
        public bool IsSelected { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }
        public double TotalRequisitionCost { get; set; }
        public string ParentDivision { get; set; }
        public string Division { get; set; }
        public bool CanIssue { get; set; }
        public bool CanApprove { get; set; }
        public bool CanDelete { get; set; }
        public bool ShowApproverDropdown { get; set; }
        /// <summary>
        /// Approver and OriginalApproverID are separate nullable ids; nothing here keeps them
        /// equal.
        /// </summary>
        public int? Approver { get; set; }
        public int? OriginalApproverID { get; set; }
        public DateTime? StatusChangeDate { get; set; }
        public IList<Quarevik.Core.Models.PartRequisitionDetailVM> PartRequisitionDetails { get; set; }
        public bool IsValidTransaction { get; set; }
        public string PRTypeDisplayValue { get; set; }
        public string WarningMessage { get; set; }

        public DateTime DateRequested { get; set; }
        public string ApproverName { get; set; }
        public string PriorityColor { get; set; }
        public string StatusColor { get; set; }
        public double RecentApproverCost { get; set; }
        public bool CanCreatePO { get; set; }

        public PRWODetailVM WODetails { get; set; }
    }

    /// <summary>
    /// Non-stock part record. Description, manufacturer, model number, last purchase cost, default
    /// image id and vendor id are typed object, so readers must cast or convert them and may find
    /// null or a value of any type.
    /// </summary>
    public class NSPartVM {
        public int NSPartID { get; set; }
        public string NSPartNumber { get; set; }
        public string NSPartName { get; set; }
        public string UOM { get; set; }
        public string UOMText { get; set; }
        public object NSPartDescription { get; set; }
        public object Manufacturer { get; set; }
        public object ModelNumber { get; set; }
        public object LastPurchaseCost { get; set; }
        public bool IsActive { get; set; }
        public int DomainID { get; set; }
        public bool IsSelected { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int ImageId { get; set; }
        public object DefaultImageID { get; set; }
        public bool IsAutoNumberAdded { get; set; }
        public bool IsAutonumberExists { get; set; }
        public object VendorID { get; set; }
        public string VendorName { get; set; }
    }
}
