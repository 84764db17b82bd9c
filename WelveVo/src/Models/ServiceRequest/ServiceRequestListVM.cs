/*
 * Holds one row of a service request list, with status and priority each given as value, text and
 * color, plus names, address and optional map coordinates.
 */
namespace WelveVo.Models.ServiceRequest
{
    using Common;
    using System;

    public class ServiceRequestListVM
    {
        public int SRID { get; set; }
        public string SRNumber { get; set; }
        public string SRType { get; set; }
        public string Status { get; set; }
        public string StatusText { get; set; }
        public string StatusInitial { get; set; }
        public string StatusColor { get; set; }
        public string Priority { get; set; }
        public string PriorityText { get; set; }
        public string PriorityColor { get; set; }
        public string IncidentAddress { get; set; }
        public DateTime? SRDate { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// Both coordinates are nullable and nothing here ties them to IsMapEnabled, which is set
        /// on its own.
        /// </summary>
        public double? XCoordinate { get; set; }
        public double? YCoordinate { get; set; }
        public bool ShowSRBrief { get; set; }
        public string Supervisor { get; set; }
        public string LeadWorker { get; set; }
        public bool IsMapEnabled { get; set; }
        /// <summary>
        /// Employee names are kept as text only, with no matching IDs in this row.
        /// </summary>
        public string InitiatedByEmployee { get; set; }
        public string AssignedToEmployee { get; set; }
        public string StreetAddress { get; set; }
        public string CompletedByEmployee { get; set; }
    }
}
