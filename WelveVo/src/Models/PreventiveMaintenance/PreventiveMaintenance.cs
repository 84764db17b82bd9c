/*
 * Plain data holders for preventive maintenance records in three shapes: a list row, an edit
 * record keyed by foreign-key ids, and a detail view. None of them holds logic, and each
 * constructor is empty, so every reference and nullable property starts as null and every bool as
 * false. The same concept is typed differently across the three, so mapping between them needs
 * care. Address is an AddressVM object in the list and detail shapes but a string in
 * PreventiveMaintenanceVM. RequestedBy and Supervisor are display strings in the list and detail
 * shapes but nullable ids in PreventiveMaintenanceVM.
 */
using System;

namespace WelveVo.Models.PreventiveMaintenance {
    public class PMListVM {
        public PMListVM() {

        }
        public int PMID { get; set; }
        /// <summary>
        /// Structured address; StreetAddress below is a separate string, not derived from it, so
        /// both must be filled wherever both are shown.
        /// </summary>
        public WelveVo.Models.Common.AddressVM Address { get; set; }
        public string PMNumber { get; set; }
        public string PMName { get; set; }
        public string WOTypeName { get; set; }
        public string TaskName { get; set; }
        public string DepartmentName { get; set; }
        public string CrewName { get; set; }
        public string EmployeeName { get; set; }
        /// <summary>
        /// Non-nullable here but bool? in PMDetailsVM, so copying from a detail record needs a
        /// default for null.
        /// </summary>
        public bool IsShutDown { get; set; }
        /// <summary>
        /// These three flags are nullable, so each can be unset as well as true or false.
        /// </summary>
        public bool? IsInterruptService { get; set; }
        public bool? IsLockOut { get; set; }
        public bool? IsSafety { get; set; }
        public string ProjectName { get; set; }
        public bool IsScheduled { get; set; }
        public string Labor { get; set; }
        public string Equipment { get; set; }
        public string Contractor { get; set; }
        public string PartNumber { get; set; }
        public string PartName { get; set; }
        public string SubTask { get; set; }
        public string CheckList { get; set; }
        public string RequestedBy { get; set; }
        public string Supervisor { get; set; }
        public bool IsSelected { get; set; }
        public string UniqueValue { get; set; }
        public double? ShapeFileId { get; set; }
        public string StreetAddress { get; set; }
        public DateTime? NextScheduleDate { get; set; }
    }

    /// <summary>
    /// Edit shape in which each nullable int id, such as AddressID, WOTypeID or MainTaskID, sits
    /// beside a name string for display; any of these ids may be null.
    /// </summary>
    public class PreventiveMaintenanceVM {

        public PreventiveMaintenanceVM() {

        }
        /// <summary>
        /// ID and PMID are separate fields; nothing here sets one from the other.
        /// </summary>
        public int ID { get; set; }
        public int PMID { get; set; }
        public string PMNumber { get; set; }
        public string PMName { get; set; }
        public string WOTypeName { get; set; }
        public string Address { get; set; }
        public string Status { get; set; }
        public string Comments { get; set; }
        public bool IsShutDown { get; set; }
        public int DomainID { get; set; }
        public int? AddressID { get; set; }
        public int? WOTypeID { get; set; }
        public int? MainTaskID { get; set; }
        public int? DepartmentID { get; set; }
        public int? CrewID { get; set; }
        public int? LeadWorker { get; set; }
        public int? ProjectID { get; set; }
        /// <summary>
        /// Non-nullable, so an instance that never sets it holds DateTime.MinValue.
        /// </summary>
        public DateTime ModifiedDate { get; set; }
        public int? RequestedBy { get; set; }
        public int? Supervisor { get; set; }
        public string MainTask { get; set; }
        public string DepartmentName { get; set; }
        public string CrewName { get; set; }
        public string LeadWorkerName { get; set; }
        public string Project { get; set; }
        public string EmployeeName { get; set; }
        public string SupervisorName { get; set; }
        public double? ShapeFileId { get; set; }
        public string UniqueValue { get; set; }
    }

    /// <summary>
    /// Holds more than PMListVM for a single record, adding description, status, craft and asset
    /// fields; it does not inherit from PMListVM, so a field added to one class is not present in
    /// the other.
    /// </summary>
    public class PMDetailsVM {
        public PMDetailsVM() {

        }
        public int PMID { get; set; }
        public WelveVo.Models.Common.AddressVM Address { get; set; }
        public string PMNumber { get; set; }
        public string PMName { get; set; }
        public string PMDescription { get; set; }
        public string WOTypeName { get; set; }
        public string TaskName { get; set; }
        public string DepartmentName { get; set; }
        public string CrewName { get; set; }
        public string EmployeeName { get; set; }
        public bool? IsShutDown { get; set; }
        public bool? IsInterruptService { get; set; }
        public bool? IsLockOut { get; set; }
        public bool? IsSafety { get; set; }
        public string ProjectName { get; set; }
        public bool IsScheduled { get; set; }
        public string Labor { get; set; }
        public string Equipment { get; set; }
        public string Contractor { get; set; }
        public string PartNumber { get; set; }
        public string PartName { get; set; }
        public string SubTask { get; set; }
        public string CheckList { get; set; }
        public string RequestedBy { get; set; }
        public string Supervisor { get; set; }
        public string Status { get; set; }
        public bool IsSelected { get; set; }
        public string UniqueValue { get; set; }
        public double? ShapeFileId { get; set; }
        public string StreetAddress { get; set; }
        public DateTime? NextScheduleDate { get; set; }
        public string CraftName { get; set; }
        public int? AssetID { get; set; }
        public string AssetName { get; set; }
    }
}
