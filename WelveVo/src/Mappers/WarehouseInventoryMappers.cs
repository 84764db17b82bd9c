/*
 * Static delegates move part and agreement data between view models and DTOs. A part list row
 * becomes a PartDetailDTO, and that DTO then feeds either the list view or the detail view. An
 * agreement detail becomes a requisition line. Each call returns a new target object, and a null
 * source throws NullReferenceException.
 */
using System;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.Agreement;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;

namespace WelveVo.Mappers
{
    public static class WarehouseInventoryMappers
    {
        /// <summary>
        /// PartVM keeps its ids as separate fields, and the whole source object also passes through
        /// SerializationHelper.Serialize, with the result stored in Part.
        /// </summary>
        public static Func<PartVM, PartDTO> Map_PartVM_PartDTO
            = p => new PartDTO
            {
                PartID = p.PartID,
                ClassID = p.ClassID,
                DomainID = p.DomainID,
                Part = SerializationHelper.Serialize(p)
            };

        /// <summary>
        /// Expands abbreviated source names into full DTO names. For example, PNumber becomes
        /// PartNumber, WareLoc becomes WarehouseAddress, AvailQty becomes AvailableQty and
        /// PDetailsID becomes PartsDetailID.
        /// </summary>
        public static Func<OL_PartListVM, PartDetailDTO> Map_OL_PartListVM_PartDTO
            = p => new PartDetailDTO
            {
                PartID = p.PartID,
                PartNumber = p.PNumber,
                PartName = p.PName,
                UOMSale = p.UOMSale,
                WarehouseAddress = p.WareLoc,
                IsActive = p.IsActive,
                ClassID = p.ClassID,
                ClassName = p.CName,
                DepartmentID = p.DeptID,
                DomainID = p.DomainID,
                AvailableQty = p.AvailQty,
                PartsDetailID = p.PDetailsID,
                WarehouseID = p.WareID,
                LocationID = p.LocID,
                AvgCost = p.AvgCost,
                LocationName = p.LocName,
                WarehouseName = p.WareName,
                CollectPartDetail = p.CollectPartDetail,
                IsKit = p.IsKit,
                UOM = p.UOM
            };

        /// <summary>
        /// List view only: cost, location, warehouse and kit fields are dropped, and AvailableQty
        /// becomes TotalAvailableQty.
        /// </summary>
        public static Func<PartDetailDTO, PartListVM> Map_PartDetailDTO_PartListVM
            = p => new PartListVM
            {
                PartID = p.PartID,
                PartNumber = p.PartNumber,
                PartName = p.PartName,
                UOMSale = p.UOMSale,
                WarehouseLocation = p.WarehouseAddress,
                IsActive = p.IsActive,
                ClassID = p.ClassID,
                ClassName = p.ClassName,
                DeptID = p.DepartmentID,
                TotalAvailableQty = p.AvailableQty
            };

        /// <summary>
        /// ClassID is nullable on the DTO, and ?? 0 turns null into 0 for the detail view. For
        /// example, null gives 0 and 7 stays 7.
        /// </summary>
        public static Func<PartDetailDTO, PartDetailVM> Map_PartDetailDTO_PartDetailVM
            = p => new PartDetailVM
            {
                PartID = p.PartID,
                PartNumber = p.PartNumber,
                PartName = p.PartName,
                UOMSale = p.UOMSale,
                IsActive = p.IsActive,
                ClassID = p.ClassID ?? 0,
                ClassName = p.ClassName,
                PartsDetailID = p.PartsDetailID,
                WarehouseName = p.WarehouseName,
                LocationName = p.LocationName,
                AvgCost = p.AvgCost,
                AvailQty = p.AvailableQty,
                LocationID = p.LocationID,
                WarehouseID = p.WarehouseID,
                IsKit = p.IsKit,
                UOM = p.UOM,
                CollectPartDetail = p.CollectPartDetail
            };

        /// <summary>
        /// A blanket type is matched case-insensitively through ToLower, and the IsNullOrEmpty
        /// check runs first so ToLower is never called on null. "Blanket" gives
        /// AgreementType.Blanket with AgreementID taken from AgreementDetailID. Null, empty or any
        /// other text gives Contract with AgreementID taken from AgreementID. RequestedAmount
        /// becomes Quantity, Price becomes Cost and ExpirationDate becomes DateNeeded.
        /// </summary>
        public static Func<AgreementDetailVM, AGItemRequisitionDetailVM> Map_AgreementDetailVM_AGItemRequisitionDetailVM
            = s => new AGItemRequisitionDetailVM
            {
                AgreementType = !string.IsNullOrEmpty(s.Type) && s.Type.ToLower() == "blanket" ? AgreementType.Blanket : AgreementType.Contract,
                ItemType = s.ItemType,
                AgreementID = !string.IsNullOrEmpty(s.Type) && s.Type.ToLower() == "blanket" ? s.AgreementDetailID : s.AgreementID,
                Description = s.ItemDescription,
                Quantity = s.RequestedAmount,
                Cost = s.Price,
                UOM = s.UOM,
                ClassID = s.ClassID,
                AccountNumber = s.AccountNumber,
                DateNeeded = s.ExpirationDate,
                ClassName = s.ClassName
            };
    }
}
