/*
 * Converts work orders between the editing view model, the stored DTO and list rows, and turns
 * several asset shapes and a service request into entries for a work order. Every conversion is a
 * static Func delegate returning a new object, and none depends on another having run first. The
 * DTO conversion joins the work order's asset names and numbers into comma-separated strings and
 * embeds a serialized copy of the view model. List conversions carry display text and colors next
 * to status and priority codes.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using System;
using System.Linq;

namespace WelveVo.Mappers
{
    // ReSharper disable once InconsistentNaming
    public static class WorkOrderMapper
    {

        /// <summary>
        /// WorkOrderAssets must not be null, because Select is called on it directly. An empty
        /// collection gives empty AssetName and AssetNumber. Names and numbers are joined in the
        /// same collection order, so assets A1 and B2 give "A1,B2" with numbers at matching
        /// positions. DepartmentID prefers DivisionID over ParentDivisionID. The DTO's LeadWorker
        /// and Supervisor receive the IDs, not the names.
        /// </summary>
        public static Func<WorkOrderVM, WorkOrderDTO> Map_WorkOrderVM_WorkOrderDTO = (w) =>
        {
            return new WorkOrderDTO
            {
                 
                ID = w.ID,
                AddressID = w.AddressID,
                DepartmentID = w.DivisionID != null ? w.DivisionID : w.ParentDivisionID,
                LeadWorker = w.LeadWorkerID, 
                MainTaskID = w.MainTaskID,
                Supervisor = w.SupervisorID,
                WOID = w.WOID,
                WOPriority = w.WOPriority,
                WOStatus = w.WOStatus,
                WOTypeID = w.WOTypeID,
                WONumber = w.WONumber,
                WODate = w.WODate,
                WOStartDate = w.WOStartDate,
                WOEndDate = w.WOEndDate,
                DomainID = w.DomainID,
                ParentWOID = w.ParentWOID,
                DaysOpen = w.DaysOpen,
                CraftID = w.CraftID,
                Location = w.Location,
                StatusChangeDate = w.StatusChangeDate,
                WOStatusInitial = w.WOStatusInitial,
                AssetName = string.Join(",", w.WorkOrderAssets.Select(a => a.AssetName).ToArray()),
                AssetNumber = string.Join(",", w.WorkOrderAssets.Select(a => a.AssetNumber).ToArray()),
                WorkOrder = SerializationHelper.Serialize(w)
                 
            };
        };

        /// <summary>
        /// WOAddress is the text from Address.Address, or empty when Address or its text is null,
        /// while the Address object itself is also passed on. The WOIncompleteAsset conditional
        /// yields the same value as IncompleteAsset in both branches.
        /// </summary>
        public static Func<WorkOrderVM, WorkOrderListVM> Map_WorkOrderVM_WorkOrderListVM = (w) =>
        {
            return new WorkOrderListVM
            {
                WOID = w.WOID,
                WOPriority = w.WOPriority,
                WOPriorityText = w.WOPriorityValue,
                WOStatus = w.WOStatus,
                WOStatusText = w.WOStatusValue,
                WONumber = w.WONumber,
                WODate = w.WODate,
                WODescription = w.WODescription,
                WOType = w.WOType,
                WOStatusColor = w.WOStatusColor,
                WOStatusInitial = w.WOStatusInitial,
                WOPriorityColor = w.WOPriorityColor,
                IncompleteAsset = w.IncompleteAsset,
                Leadworker = w.LeadWorker,
                Supervisor = w.Supervisor,
                WOMainTask = w.MainTask,
                CraftName = w.CraftName,
                ParentDivision = w.ParentDivision,
                Division = w.Division,
                Address = w.Address,
                WOAddress = w.Address != null && w.Address.Address != null ? w.Address.Address : string.Empty,
                WOIncompleteAsset = w.IncompleteAsset != null ? w.IncompleteAsset : null
            };
        };


        /// <summary>
        /// The address is rebuilt from the WOAddress text alone, and only when the row's Address is
        /// not null, so other AddressVM fields are not kept. Leadworker and WOIncompleteAsset are
        /// not copied back.
        /// </summary>
        public static Func<WorkOrderListVM, WorkOrderVM> Map_WorkOrderListVM_WorkOrderVM = (w) =>
        {
            return new WorkOrderVM
            {
                WOID = w.WOID,
                WOPriority = w.WOPriority,
                WOPriorityValue = w.WOPriorityText,
                WOStatus = w.WOStatus,
                WOStatusValue = w.WOStatusText,
                WONumber = w.WONumber,
                WODate = w.WODate,
                WODescription = w.WODescription,
                WOType = w.WOType,
                WOStatusColor = w.WOStatusColor,
                WOStatusInitial = w.WOStatusInitial,
                WOPriorityColor = w.WOPriorityColor,
                IncompleteAsset = w.IncompleteAsset,
                Supervisor = w.Supervisor,
                MainTask = w.WOMainTask,
                CraftName = w.CraftName,
                ParentDivision = w.ParentDivision,
                Division = w.Division,
                Address = w.Address == null ? null : new AddressVM
                {
                    Address = w.WOAddress
                }

            };
        };

        /// <summary>
        /// Copies the common asset summary field for field. AMCategory stays unset here, unlike the
        /// inspection and list-row conversions, which fill it from Category.
        /// </summary>
        public static Func<CommonAssetVM,WorkOrderAssetVM> Map_CommonAssetVM_WorkOrderAssetVM = (w) =>
        {
            return new WorkOrderAssetVM
            {
                AssetID = w.AssetID,
                AssetName = w.AssetName,
                AssetNumber = w.AssetNumber,
                UniqueValue = w.UniqueValue,
                ShapeFileId = w.ShapeFileId,
                Address = w.Address,
                AMClass = w.AMClass,
                Department = w.Department,
                ImageId = w.ImageId,
                
            };
        };

        /// <summary>
        /// The inspection asset's Category becomes AMCategory. No address, unique value, shape file
        /// or image is carried.
        /// </summary>
        public static Func<InspectionAssetVM, WorkOrderAssetVM> Map_InspectionAssetVM_WorkOrderAssetVM = (w) =>
        {
            return new WorkOrderAssetVM
            {
                AssetID = w.AssetID,
                AssetName = w.AssetName,
                AssetNumber = w.AssetNumber,
                AMClass = w.AMClass,
                Department = w.Department,
                AMCategory = w.Category
            };
        };

        /// <summary>
        /// Priority fills both WOPriority and WOPriorityText, while the status code and StatusText
        /// stay separate. WOIncompleteAsset maps to IncompleteAsset, and Requester, Department and
        /// DaysOpen are carried across.
        /// </summary>
        public static Func<LinkedWOListVM, WorkOrderListVM> Map_LinkedWOListVM_WorkOrderListVM = (w) =>
        {
            return new WorkOrderListVM
            {
                WOID = w.WOID,
                WOPriority = w.Priority,
                WOPriorityText = w.Priority,
                WOStatus = w.Status,
                WOStatusText = w.StatusText,
                WONumber = w.WONumber,
                WODate = w.WODate,
                WOType = w.WOType,
                WOMainTask = w.MainTask,
                WOStatusColor = w.StatusColor,
                WOPriorityColor = w.PriorityColor,
                IncompleteAsset = w.WOIncompleteAsset,
                Requester = w.Requester,
                Department = w.Department,
                DaysOpen = w.DaysOpen
            };
        };
        
        /// <summary>
        /// The list row's Category becomes AMCategory, and Address is assigned as it is.
        /// </summary>
        public static Func<AssetListVM, WorkOrderAssetVM> Map_AssetListVM_WorkOrderAssetVM = (w) =>
        {
            return new WorkOrderAssetVM
            {
                AssetID = w.AssetID,
                AssetName = w.AssetName,
                AssetNumber = w.AssetNumber,
                Address = w.Address,
                AMClass = w.AMClass,
                Department = w.Department,
                AMCategory = w.Category
            };
        };

        /// <summary>
        /// DepartmentID and Department come only from DivisionID and Division, with no fallback to
        /// the parent division. A request with only ParentDivisionID set therefore gets
        /// DivisionID's null value.
        /// </summary>
        public static Func<ServiceRequestVM, WorkOrderSRVM> Map_ServiceRequestVM_WorkOrderSRVM = (s) => {
            return new WorkOrderSRVM
            {
                SRID = s.SRID,
                SRNumber = s.SRNumber,
                SRDescription = s.SRDescription,
                SRTypeID = s.SRTypeID,
                SRType = s.SRType,
                DepartmentID = s.DivisionID,
                Department = s.Division,
                SRStatus = s.SRStatus,
                SRStatusColor = s.SRStatusColor
            };
        };
    }
}
