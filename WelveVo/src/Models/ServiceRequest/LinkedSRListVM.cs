/*
 * Holds one row for a list of service requests linked to another, with display text and colors for
 * status and priority.
 */
namespace WelveVo.Models.ServiceRequest
{
    using Common;
    using System;

    /// <summary>
    /// ViewModel which holds details for the hierarchical or linked service request.
    /// </summary>
    public class LinkedSRListVM
    {
        public LinkedSRListVM() { }
        public int SRID { get; set; }
        public string CustomerName { get; set; }
        public string DepartmentName { get; set; }
        /// <summary>
        /// Null when no date is set.
        /// </summary>
        public DateTime? SRDate { get; set; }
        public string SRDescription { get; set; }
        public string SRNumber { get; set; }
        public int? DepartmentID { get; set; }
        public int? RequestedByID { get; set; }
        public string RequestedBy { get; set; }
        public string SRStatus { get; set; }
        public string StatusInitial { get; set; }
        public string SRStatusColor { get; set; }
        public int? SRTypeID { get; set; }
        public string SRServiceRequestType { get; set; }
        public string SRPriority { get; set; }
        public string SRPriorityColor { get; set; }
        public string IncidentAddress { get; set; }
        /// <summary>
        /// Both Department and DepartmentName exist, as do DepartmentID and RequestedByID beside
        /// their text; nothing here keeps each pair in step.
        /// </summary>
        public string Department { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// IsSelected and ShowSRBrief are plain flags with no logic of their own.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool ShowSRBrief { get; set; }
        public string Supervisor { get; set; }
        public string LeadWorker { get; set; }
    }
}
