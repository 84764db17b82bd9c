/*
 * Converts asset records between the view models used by screens, the DTO shape with flat columns,
 * list rows and summary shapes. Each conversion is a static Func delegate that builds a new object
 * from its input and keeps no state, so the conversions can be called in any order, for example
 * inside a LINQ Select. The conversions into AssetDTO derive a status string from IsActive. Where
 * a child division and a parent division are both present, the department ID comes from the child
 * division first.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using LookupVM = WelveVo.Models.Common.LookupVM;
using System;

namespace WelveVo.Mappers
{
    public static class AssetInventoryMappers
    {
        /// <summary>
        /// Builds the stored form of an asset. DepartmentID takes DivisionID when it is not null,
        /// otherwise ParentDivisionID. For example, DivisionID null and ParentDivisionID 7 gives 7.
        /// Status is "Active" when IsActive is true, otherwise "InActive". Asset holds
        /// SerializationHelper's serialization of the whole view model, so the DTO carries it next
        /// to the copied columns.
        /// </summary>
        public static Func<AssetVM,AssetDTO> Map_AssetVM_AssetDTO = (assetVM) =>
        {
            return new AssetDTO
            {

                ID = assetVM.ID,
                AssetID = assetVM.AssetID,
                AddressID = assetVM.AddressID,
                AssetName = assetVM.AssetName,
                AssetNumber = assetVM.AssetNumber,
                CategoryID = assetVM.CategoryID,
                ClassID = assetVM.ClassID,
                DepartmentID = assetVM.DivisionID != null ? assetVM.DivisionID : assetVM.ParentDivisionID,
                IsActive = assetVM.IsActive,
                ScanCodeNumber = assetVM.ScanCodeNo,
                ParentAssetID = assetVM.ParentAssetID,
                SecondaryName = assetVM.SecondaryName,
                Status = assetVM.IsActive ? "Active" : "InActive",
                DomainID = assetVM.DomainID,
                Asset = SerializationHelper.Serialize(assetVM)
            };
            
        };

        /// <summary>
        /// Not a mirror of Map_AssetVM_AssetDTO. DepartmentID comes back as ParentDivisionID and
        /// DivisionID stays unset. For example, DivisionID 12 with ParentDivisionID 3 becomes
        /// DepartmentID 12, which returns as ParentDivisionID 12. ScanCodeNumber, DomainID, Status
        /// and the serialized Asset are not read back.
        /// </summary>
        public static Func<AssetDTO, AssetVM> Map_AssetDTO_AssetVM = (assetDTO) =>
        {
            return new AssetVM
            {
                ID = assetDTO.ID,
                AssetID = assetDTO.AssetID,
                AddressID = assetDTO.AddressID,
                AssetName = assetDTO.AssetName,
                AssetNumber = assetDTO.AssetNumber,
                CategoryID = assetDTO.CategoryID,
                ClassID = assetDTO.ClassID,
                ParentDivisionID = assetDTO.DepartmentID,
                IsActive = assetDTO.IsActive,
                ParentAssetID = assetDTO.ParentAssetID,
                SecondaryName = assetDTO.SecondaryName
            };
             
        };

        /// <summary>
        /// DepartmentID follows the same division-first rule as Map_AssetVM_AssetDTO. The
        /// Department name uses Division unless it is null or empty, then falls back to
        /// ParentDivision. The ID rule tests only for null, while the name rule also treats "" as
        /// missing.
        /// </summary>
        public static Func<AssetVM, AssetListVM> Map_AssetVM_AssetListVM = (assetVM) =>
        {
            return new AssetListVM
            {
                AssetID = assetVM.AssetID,
                AddressID = assetVM.AddressID,
                AssetName = assetVM.AssetName,
                AssetNumber = assetVM.AssetNumber,
                CategoryID = assetVM.CategoryID,
                ClassID = assetVM.ClassID,
                DepartmentID = assetVM.DivisionID != null ? assetVM.DivisionID : assetVM.ParentDivisionID,
                Address = assetVM.Address,
                AMClass = assetVM.AMClass,
                Category = assetVM.Category,
                CorrectiveCount = assetVM.CorrectiveCount,
                Department = string.IsNullOrEmpty(assetVM.Division) ? assetVM.ParentDivision : assetVM.Division,
                IsActive = assetVM.IsActive,
                PreventativeCount = assetVM.PreventativeCount,
                ShapeFileId = assetVM.ShapeFileId,
                UniqueValue = assetVM.UniqueValue

            };

        };

        /// <summary>
        /// Narrows a condition-assessment asset to the common summary shape, field for field,
        /// including ImageId.
        /// </summary>
        public static Func<CAAssetVM , CommonAssetVM> Map_CAAssetVM_CommonAssetVM = (assetVM) =>
        {
            return new CommonAssetVM
            {
                AssetID = assetVM.AssetID,
                AssetName = assetVM.AssetName,
                AssetNumber = assetVM.AssetNumber,
                UniqueValue = assetVM.UniqueValue,
                ShapeFileId = assetVM.ShapeFileId,
                Address = assetVM.Address,
                Category = assetVM.Category,
                AMClass = assetVM.AMClass,
                Department = assetVM.Department,
                ImageId = assetVM.ImageId
            };

        };

        /// <summary>
        /// Builds an AssetDTO from the abbreviated list row, setting both ID and AssetID from
        /// AssetID. CatID and ClassID become 0 when null, so CatID null gives CategoryID 0 and
        /// CatID 5 gives 5. Status is derived from IsActive as in Map_AssetVM_AssetDTO, but no
        /// serialized Asset is set here. Reset is passed through.
        /// </summary>
        public static Func<OL_AssetListVM, AssetDTO> Map_OL_AssetListVM_AssetDTO = (assetVM) =>
        {
            return new AssetDTO
            {
                ID = assetVM.AssetID,
                AssetID = assetVM.AssetID,
                AddressID = assetVM.AddrID,
                AssetName = assetVM.AName,
                AssetNumber = assetVM.ANumber,
                CategoryID = assetVM.CatID == null ? 0 : (int)assetVM.CatID,
                ClassID = assetVM.ClassID == null ? 0 : (int)assetVM.ClassID,
                DepartmentID = assetVM.DeptID,
                IsActive = assetVM.IsActive,
                Status = assetVM.IsActive ? "Active" : "InActive",
                DomainID = assetVM.DomainID,
                Address = assetVM.Addr,
                Category = assetVM.CatName,
                Class = assetVM.Class,
                CorrectiveCount = assetVM.CorrCount,
                Department = assetVM.Dept,
                PreventiveCount = assetVM.PrevCount,
                ScanCodeNumber = assetVM.SCodeNo,
                ShapeFileId = assetVM.ShapeFileId,
                UniqueValue = assetVM.UniqueValue,
                Reset = assetVM.Reset,


            };


        };

        /// <summary>
        /// The DTO's plain Address text is wrapped in a new AddressVM with only AddressText set.
        /// This AddressVM is created even when the text is null. Class feeds AMClass and
        /// PreventiveCount feeds PreventativeCount.
        /// </summary>
        public static Func<AssetDTO,AssetListVM> Map_AssetDTO_AssetListVM = (assetVM) =>
        {
            return new AssetListVM
            {
                AssetID = assetVM.AssetID,
                AddressID = assetVM.AddressID,
                AssetName = assetVM.AssetName,
                AssetNumber = assetVM.AssetNumber,
                CategoryID = assetVM.CategoryID,
                ClassID = assetVM.ClassID,
                DepartmentID = assetVM.DepartmentID,
                 
                Address = new AddressVM { 
                    AddressText = assetVM.Address }, 
                AMClass = assetVM.Class,
                Category = assetVM.Category, 
                CorrectiveCount = assetVM.CorrectiveCount, 
                Department = assetVM.Department,
                IsActive = assetVM.IsActive, 
                PreventativeCount = assetVM.PreventiveCount, 
                ShapeFileId = assetVM.ShapeFileId, 
                UniqueValue = assetVM.UniqueValue
            };


        };

        /// <summary>
        /// Returns an AssetVM, not a list row. DepartmentID and Department go to DivisionID and
        /// Division, whereas Map_AssetDTO_AssetVM puts the department into ParentDivisionID. The
        /// address text is wrapped in an AddressVM as in Map_AssetDTO_AssetListVM.
        /// </summary>
        public static Func<AssetDTO, AssetVM> Map_OL_AssetDTO_AssetListVM = (assetVM) =>
        {
             return new AssetVM
            {
                AssetID = assetVM.AssetID,
                AddressID = assetVM.AddressID,
                AssetName = assetVM.AssetName,
                AssetNumber = assetVM.AssetNumber,
                CategoryID = assetVM.CategoryID,
                ClassID = assetVM.ClassID,
                DivisionID = assetVM.DepartmentID,

                Address = new AddressVM { AddressText = assetVM.Address },
                AMClass = assetVM.Class,
                Category = assetVM.Category,
                CorrectiveCount = assetVM.CorrectiveCount,
                Division = assetVM.Department,
                PreventativeCount = assetVM.PreventiveCount,
                IsActive = assetVM.IsActive
            };

        };

        /// <summary>
        /// Maps from LookupVM to MeterTypeVM, the reverse of the order in its name. Text becomes
        /// MeterType and Id becomes MeterTypeID.
        /// </summary>
        public static Func<LookupVM, MeterTypeVM> Map_MeterTypeVM_LookupVM = (lookUpVM) =>
        {
            return new MeterTypeVM
            {
                MeterType = lookUpVM.Text,
                MeterTypeID = lookUpVM.Id
            };
        };
    }
}
