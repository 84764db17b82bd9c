/*
 * Describes one row of an inspection list: number, type, status with colour and initial, asset
 * name and address text, date, people, organisation names and display flags. Asset is a single
 * nested CommonAssetVM, while InspectionAssets, created empty by the constructor, can hold
 * several.
 */
using WelveVo.Entities;
using System;
using System.Collections.Generic;

namespace WelveVo.Models.Inspection
{
    public class InspectionListVM
    {
        public InspectionListVM()
        {
            InspectionAssets = new List<CommonAssetVM>();
        }
        public int InspectionID { get; set; }
        public string InspectionNumber { get; set; }
        public string InspectionTypeName { get; set; }
        public string InspectionStatus { get; set; }
        public string InspectionStatusColor { get; set; }
        public string InspectionStatusInitial { get; set; }
        public string InspectionAssetName { get; set; }
        public string SupervisorName { get; set; }
        /// <summary>
        /// AssetAddress is plain text kept apart from Asset.Address; nothing in this class keeps
        /// the two in step.
        /// </summary>
        public string AssetAddress { get; set; }
        public DateTime? InspectionDate { get; set; }
        public string Comments { get; set; }
        public string LeadWorkerName { get; set; }
        public CommonAssetVM Asset { get; set; }
        public string Department{ get; set; }
        public string Division { get; set; }
        public string ParentDivision { get; set; }
        public bool ShowInsBrief { get; set; }
        public bool IsMapEnabled { get; set; }
        public string Employee { get; set; }
        public bool IsFlushing { get; set; }

        public List<CommonAssetVM> InspectionAssets { get; set; }
    }
}
