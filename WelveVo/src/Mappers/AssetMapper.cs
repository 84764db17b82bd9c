/*
 * Holds static delegates that copy work order and asset view models into list view models, one new
 * target object per call, ready to pass to LINQ Select. The three AssetListVM mappings fill
 * different subsets of the target, and any property a mapping leaves out keeps its default. A null
 * source throws NullReferenceException when the lambda reads its first member.
 */
using System;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Mappers
{
    public static class AssetMapper
    {
        /// <summary>
        /// WOStatus fills both WOStatus and WOStatusText, and WOPriority fills both WOPriority and
        /// WOPriorityText, so each text field matches its source value. WOTask fills WOMainTask.
        /// </summary>
        public static Func<AssetWOVM, WorkOrderListVM> Map_WorkOrderListVM_AssetWOVM
            = s => new WorkOrderListVM
            {
                WOID = s.WOID,
                WONumber = s.WONumber,
                WOStatus = s.WOStatus,
                WOStatusText = s.WOStatus,
                WOStatusInitial = s.WOStatusInitial,
                WOPriority = s.WOPriority,
                WOType = s.WOType,
                WOMainTask = s.WOTask,
                WOPriorityColor = s.WOPriorityColor,
                WOStatusColor = s.WOStatusColor,
                WODescription = s.WODescription,
                ShowWOBrief = s.ShowWOBrief,
                WODate = s.WODate,
                WOPriorityText = s.WOPriority
            };

        /// <summary>
        /// Department comes from ParentDivision. This mapping is the only one of the three that
        /// sets IsActive, cost, date and ScanCodeNo fields, and it leaves UniqueValue, ShapeFileId
        /// and Category at their defaults.
        /// </summary>
        public static Func<AssetVM, AssetListVM> Map_AssetListVM_AssetVM
            = a => new AssetListVM
            {
                ImageId = a.ImageId,
                AssetID = a.AssetID,
                AssetName = a.AssetName,
                AssetNumber = a.AssetNumber,
                AMClass = a.AMClass,
                Department = a.ParentDivision,
                IsActive = a.IsActive,
                Address = a.Address,
                PurchaseCost = a.PurchaseCost,
                PurchaseDate = a.PurchaseDate,
                InstallDate = a.InstallDate,
                WarrantyExpiryDate = a.WarrantyExpiryDate,
                ScanCodeNo = a.ScanCodeNo
            };

        /// <summary>
        /// Copies the same ten fields as the CAAssetVM mapping below, so IsActive, cost and date
        /// fields keep their defaults.
        /// </summary>
        public static Func<CommonAssetVM, AssetListVM> Map_AssetListVM_CommonVM
            = a => new AssetListVM
            {
                ImageId = a.ImageId,
                AssetID = a.AssetID,
                AssetName = a.AssetName,
                AssetNumber = a.AssetNumber,
                AMClass = a.AMClass,
                Address = a.Address,
                UniqueValue = a.UniqueValue,
                ShapeFileId = a.ShapeFileId,
                Category = a.Category,
                Department = a.Department
            };

        public static Func<CAAssetVM, AssetListVM> Map_AssetListVM_CAVM
            = a => new AssetListVM
            {
                ImageId = a.ImageId,
                AssetID = a.AssetID,
                AssetName = a.AssetName,
                AssetNumber = a.AssetNumber,
                AMClass = a.AMClass,
                Address = a.Address,
                UniqueValue = a.UniqueValue,
                ShapeFileId = a.ShapeFileId,
                Category = a.Category,
                Department = a.Department
            };
    }
}
