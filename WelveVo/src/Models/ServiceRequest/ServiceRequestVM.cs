/*
 * Holds the full state of one service request: its basic fields, child collections of customers,
 * resources, misc costs, custom fields, comments and linked requests, and fields from a related
 * work order. The constructor fills each collection and the incident address so a new instance can
 * be read at once. UpdateSR copies an edit form's fields onto this instance, turning its date
 * strings into DateTime values, and returns the same instance. Clone makes a shallow copy that
 * shares those collections with the original.
 */
namespace WelveVo.Models.ServiceRequest
{
    using WelveVo.Entities;
    using WelveVo.Models.Common;
    using WelveVo.Models.WorkOrder;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class ServiceRequestVM : IQueueEntity
    {
        /// <summary>
        /// Among reference members only these seven start non-null; the setters are public, so a
        /// caller can still set any of them to null later.
        /// </summary>
        public ServiceRequestVM()
        {
            SRCustomer = new List<SRCustomerVM>();
            SRResource = new List<ServiceRequestResourceVM>();
            SRMiscCost = new List<MiscCostVM>();
            CustomFields = new List<CustomFieldVM>();
            IncidentAddress = new AddressVM();
            SRComments = new List<CommentsVM>();
            HierarchicalServiceRequests = new List<LinkedSRListVM>();
        }
        public int ID { get; set; }
        public int SRID { get; set; }
        public string SRNumber { get; set; }
        public DateTime? SRDate { get; set; }
        public string SRDescription { get; set; }
        public int? SRTypeID { get; set; }
        public string SRType { get; set; }
        public string SRPriority { get; set; }
        public string SRPriorityValue { get; set; }
        public string SRPriorityColor { get; set; }
        public string SRStatus { get; set; }
        public string SRStatusInitial { get; set; }
        public string SRStatusValue { get; set; }
        public string SRStatusColor { get; set; }
        public int? InitiatedBy { get; set; }
        public string InitiatedByEmployee { get; set; }
        public int? AssignedTo { get; set; }
        public string AssignedToEmployee { get; set; }
        public int? CompletedBy { get; set; }
        public string CompletedByEmployee { get; set; }
        public int? IncidentAddressID { get; set; }
        public AddressVM IncidentAddress { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public DateTime? StatusChangeDate { get; set; }
        public double? XCoordinate { get; set; }
        public double? YCoordinate { get; set; }
        public bool? IsInternal { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
        public ICollection<SRCustomerVM> SRCustomer { get; set; }
        public ICollection<ServiceRequestResourceVM> SRResource { get; set; }
        public ICollection<MiscCostVM> SRMiscCost { get; set; }
        public ICollection<LinkedSRListVM> HierarchicalServiceRequests { get; set; }
        public List<CustomFieldVM> CustomFields { get; set; }
        public IEnumerable<CommentsVM> SRComments { get; set; }
        public int? ParentSRID { get; set; }
        /// <summary>
        /// Not nullable, so it reads 0 until set.
        /// </summary>
        public int WOID { get; set; }
        public string WONumber { get; set; }
        public string WOStatus { get; set; }
        public string WOStatusInitial { get; set; }
        public string WOStatusColor { get; set; }
        public int? TaskID { get; set; }
        public string TaskName { get; set; }
        public DateTime? WODate { get; set; }
        public string WOType { get; set; }
        public string WODesc { get; set; }
        public string WOAsset { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Not nullable, so it holds DateTime.MinValue until set.
        /// </summary>
        public DateTime ModifiedDate { get; set; }
        public double? SRResourceTotalCost { get; set; }
        public bool HasTypeUDF { get; set; }
        public bool HasDepartmentUDF { get; set; }
        public int DaysActive { get; set; }
        public int DomainID { get; set; }
        public double? PercentComplete { get; set; }
        public string ResponseTime { get; set; }
        public int? ProjectID { get; set; }
        public string Project { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsNumberUpdated { get; set; }
        public int LastInsertedID { get; set; }
        public string UpdatedNumber { get; set; }
        public string WOPriority { get; set; }
        public string WOPriorityColor { get; set; }
        public string WODepartment { get; set; }
        public string WODivision { get; set; }
        public string WOSupervisor { get; set; }
        public string WOLead { get; set; }
        public string WOAddress { get; set; }
        public string OldEntity { get; set; }

        /// <summary>
        /// Copies the edit form's fields onto this instance and returns it, so the caller gets the
        /// same object back; ID, SRID, DomainID and every field the form lacks keep their old
        /// values.
        /// </summary>
        public ServiceRequestVM UpdateSR(ServiceRequestBasicInfoVM editVM)
        {
            // The customer list is built before any field changes; if editVM.srCustomer is null
            // the list holds one null entry.
            var srCustomerVM = new List<SRCustomerVM>();
            srCustomerVM.Add(editVM.srCustomer);
            this.SRNumber = editVM.SRNumber;
            // An empty or null string gives null. The invariant culture keeps AM and PM parsing
            // the same on every device.
            this.SRDate = !string.IsNullOrEmpty(editVM.SRDate) ? (DateTime?)DateTime.ParseExact(editVM.SRDate, "MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture) : null;
            this.SRDescription = editVM.SRDescription;
            this.SRTypeID = editVM.SRTypeID;
            this.SRType = editVM.SRType;
            this.SRPriority = editVM.SRPriority;
            this.SRStatus = editVM.SRStatus;
            this.InitiatedBy = editVM.InitiatedBy;
            this.InitiatedByEmployee = editVM.InitiatedByEmployee;
            this.CompletedBy = editVM.CompletedBy;
            this.CompletedByEmployee = editVM.CompletedByEmployee;
            this.AssignedTo = editVM.AssignedTo;
            this.AssignedToEmployee = editVM.AssignedToEmployee;
            this.IncidentAddressID = editVM.IncidentAddressID;
            // Keeps IncidentAddress non-null, as the constructor set it.
            this.IncidentAddress = editVM.IncidentAddress ?? new AddressVM();
            // A non-empty string that does not match throws FormatException after earlier fields
            // are already copied; for instance a one-digit month fails because MM needs two
            // digits, while h takes a one- or two-digit hour.
            this.StartDate = !string.IsNullOrEmpty(editVM.StartDate) ? (DateTime?)DateTime.ParseExact(editVM.StartDate, "MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture) : null;
            this.CompletionDate = !string.IsNullOrEmpty(editVM.CompletionDate) ? (DateTime?)DateTime.ParseExact(editVM.CompletionDate, "MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture) : null;
            this.IsInternal = editVM.IsInternal;
            this.ParentDivisionID = editVM.ParentDivisionID;
            this.ParentDivision = editVM.ParentDivision;
            this.DivisionID = editVM.DivisionID;
            this.Division = editVM.Division;
            // Replaces the whole collection, so any earlier customers are dropped rather than
            // merged.
            this.SRCustomer = srCustomerVM;
            this.Project = editVM.Project;
            this.ProjectID = editVM.ProjectID;

            return this;
        }
        /// <summary>
        /// MemberwiseClone copies references, so the clone shares IncidentAddress and every
        /// collection; adding to the clone's SRResource changes the original, while UpdateSR on the
        /// clone assigns a new SRCustomer list and leaves the original's alone.
        /// </summary>
        public ServiceRequestVM Clone()
        {
            return (ServiceRequestVM)this.MemberwiseClone();
        }
    }
}
