/*
 * Holds one row of a work order list, with status and priority each given as value, text and
 * color, plus people, place, assets and age.
 */
namespace WelveVo.Models.WorkOrder
{
    using Common;
    using System;
    using System.Collections.Generic;

    public class WorkOrderListVM
    {
        public int WOID { get; set; }
        public string WONumber { get; set; }
        public string WOStatus { get; set; }
        public string WOStatusText { get; set; }
        public string WOStatusInitial { get; set; }
        public string WOStatusColor { get; set; }
        public string WOPriority { get; set; }
        public string WOPriorityText { get; set; }
        public string WOPriorityColor { get; set; }
        public DateTime? WODate { get; set; }
        public string WOType { get; set; }
        /// <summary>
        /// WOIncompleteAsset and IncompleteAsset are separate properties of the same type; nothing
        /// here keeps them in step.
        /// </summary>
        public WorkOrderAssetVM WOIncompleteAsset { get; set; }
        public string WOAddress { get; set; }
        public string WODescription { get; set; }
        public string WOMainTask { get; set; }
        public string CraftName { get; set; }
        public bool ShowWOBrief { get; set; }
        /// <summary>
        /// Supervisor and Leadworker sit beside SupervisorName and LeadName, again with nothing
        /// here linking the pairs.
        /// </summary>
        public string Supervisor { get; set; }
        public string Leadworker { get; set; }
        public string ParentDivision { get; set; }
        public string Division { get; set; }
        public WorkOrderAssetVM IncompleteAsset { get; set; }
        public AddressVM Address { get; set; }
        public bool IsMapEnabed { get; set; }
        public string Department { get; set; }
        public string Requester { get; set; }
        public int? MainTaskID { get; set; }
        /// <summary>
        /// Not nullable; 0 until set.
        /// </summary>
        public int DaysOpen { get; set; }
        /// <summary>
        /// No initializer, so this list stays null until set.
        /// </summary>
        public List<WorkOrderAssetVM> WOAssets { get; set; }
        public string SupervisorName { get; set; }
        public string LeadName { get; set; }
    }
}
