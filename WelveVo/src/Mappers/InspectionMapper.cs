/*
 * Static delegate fields that move inspection data between view models and DTOs, and between view
 * model shapes used for lists, detail, custom fields and asset pickers. Custom field definitions
 * go out as flat DTOs. On the way back, the field, option and zone lists are rejoined by matching
 * InspectionFieldID and InspectionTypeID. Inspection custom fields are also re-expressed as
 * generic CustomFieldVM items so shared custom field code can render them. Several pairs are
 * inverses, such as the zone and option mappers, and the list/detail pair carries a shared subset
 * of fields.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Mappers
{
    /// <summary>
    /// Holds only static Func fields; each one builds a new target object from its arguments and
    /// keeps nothing between calls.
    /// </summary>
    public static class InspectionMapper
    {
        #region Mappers from View Models to DTOs


        /// <summary>
        /// A missing Asset yields empty strings for AssetName and AssetNumber instead of an
        /// exception. Department and division IDs are copied as they are, with no fallback between
        /// them. Inspection stores the serialized whole view model, Asset included.
        /// </summary>
        public static Func<InspectionVM, InspectionDTO> Map_InspectionVM_InspectionDTO =
          (i) => new InspectionDTO
          {
              ID = i.ID,
              InspectionID = i.InspectionID,
              InspectionNumber = i.InspectionNumber,
              InspectionTypeID = i.InspectionTypeID,
              AssetID = i.AssetID,
              AssetName =i.Asset != null ? i.Asset.AssetName : string.Empty,
              AssetNumber = i.Asset != null ? i.Asset.AssetNumber : string.Empty,
              DomainID = i.DomainID,
              InspectionDate = i.InspectionDate,
              Comments = i.Comments,
              AssignedTo = i.AssignedTo,
              ModifiedBy = i.ModifiedBy,
              ModifiedDate = i.ModifiedDate,
              InspectionStatus = i.InspectionStatus,
              Supervisor = i.Supervisor,
              DepartmentID = i.DepartmentID,
              ParentDivisionID = i.ParentDivisionID,
              DivisionID = i.DivisionID,
              ParentDepartmentID = i.ParentDepartmentID,
              Inspection = SerializationHelper.Serialize(i)
          };

        #endregion

        #region Mappers from View Models to View Models
        /// <summary>
        /// Reads an AssetInspectionVM and builds an InspectionListVM, the reverse of the order in
        /// the field name. Only the summary columns shown per asset are set.
        /// </summary>
        public static Func<AssetInspectionVM, InspectionListVM> Map_InspectionListVM_AssetInspectionVM =
          (s) => new InspectionListVM
          {
              InspectionID = s.InspectionID,
              InspectionNumber = s.InspectionNumber,
              InspectionDate = s.InspectionDate,
              InspectionAssetName = s.AssetName,
              InspectionTypeName = s.InspectionType,
              InspectionStatus = s.Status,
              InspectionStatusColor = s.StatusColor,
          };

        /// <summary>
        /// Copies the definition of the field only; its options and zones are not carried and are
        /// mapped through their own DTO mappers.
        /// </summary>
        public static Func<InspectionCustomFieldVM, InspectionCustomFieldDTO> Map_InspectionCustomFieldVM_InspectionCustomFieldDTO =
          (i) => new InspectionCustomFieldDTO
          {
              InspectionFieldID = i.InspectionFieldID,
              InspectionFieldName = i.InspectionFieldName,
              LabelCaption = i.LabelCaption,
              ModifiedCaption = i.ModifiedCaption,
              InspectionTypeID = i.InspectionTypeID,
              FieldType = i.FieldType,
              FieldDataType = i.FieldDataType,
              AttributeDataType = i.AttributeDataType,
              FieldLength = i.FieldLength,
              IsMandatory = i.IsMandatory,
              IsEditable = i.IsEditable,
              Zone = i.Zone,
              SortOrder = i.SortOrder,
              IsHidden = i.IsHidden,
              DomainID = i.DomainID,
              ModifiedBy = i.ModifiedBy,
              ModifiedDate = i.ModifiedDate,
              AttributeSize = i.AttributeSize,
              MinValue = i.MinValue,
              MaxValue = i.MaxValue,
              IsValidate = i.IsValidate,
              InspectionFieldZoneID = i.InspectionFieldZoneID

          };

        /// <summary>
        /// s.Asset itself must be non-null, because only AssetName and Address are checked, one
        /// level down. A null Address gives an empty AssetAddress; otherwise the nested
        /// Address.Address string is used. Department is filled from ParentDepartment, which the
        /// reverse mapper below relies on.
        /// </summary>
        public static Func<InspectionVM, InspectionListVM> Map_InspectionVM_InspectionListVM =
          (s) => new InspectionListVM
          {
              InspectionID = s.InspectionID,
              InspectionNumber = s.InspectionNumber,
              InspectionTypeName = s.InspectionTypeName,
              InspectionStatus = s.InspectionStatus,
              InspectionStatusColor = s.InspectionStatusColor,
              InspectionStatusInitial = s.InspectionStatusInitial,
              InspectionAssetName = s.Asset.AssetName != null ? s.Asset.AssetName : string.Empty,
              SupervisorName = s.SupervisorName,
              AssetAddress = s.Asset.Address != null ? s.Asset.Address.Address : string.Empty,
              InspectionDate = s.InspectionDate,
              Comments = s.Comments,
              LeadWorkerName = s.LeadWorkerName,
              Employee = s.Employee,
              Asset = s.Asset,
              Department = s.ParentDepartment,
              Division = s.Division,
              ParentDivision = s.ParentDivision
          };

        /// <summary>
        /// Reverses the list mapping for the fields both shapes share; Department goes back into
        /// ParentDepartment so a round trip keeps it. AssetID is taken from the Asset, or 0 when
        /// there is none. InspectionStatusInitial, AssetAddress and Employee are not carried back.
        /// </summary>
        public static Func<InspectionListVM, InspectionVM> Map_InspectionListVM_InspectionVM =
          (s) => new InspectionVM
          {
              InspectionID = s.InspectionID,
              InspectionNumber = s.InspectionNumber,
              InspectionTypeName = s.InspectionTypeName,
              InspectionStatus = s.InspectionStatus,
              InspectionStatusColor = s.InspectionStatusColor,
              Asset = s.Asset,
              SupervisorName = s.SupervisorName,
              InspectionDate = s.InspectionDate,
              Comments = s.Comments,
              LeadWorkerName = s.LeadWorkerName,
              ParentDepartment = s.Department,
              Division = s.Division,
              ParentDivision = s.ParentDivision,
              AssetID = s.Asset != null ? s.Asset.AssetID : 0
          };

        /// <summary>
        /// Straight copy of one option row for a custom field, DomainID included.
        /// </summary>
        public static Func<InsCustomFieldOptionVM, InsCustomFieldOptionDTO> Map_InsCustomFieldOptionVM_InsCustomFieldOptionDTO =
         (i) => new InsCustomFieldOptionDTO
         {
             InspectionFieldOptionID = i.InspectionFieldOptionID,
             InspectionFieldID = i.InspectionFieldID,
             FieldOptionValue = i.FieldOptionValue,
             IsActive = i.IsActive,
             DomainID = i.DomainID
         };

        /// <summary>
        /// Copies one zone row, keyed by InspectionTypeID, which the custom field mapper uses to
        /// select zones.
        /// </summary>
        public static Func<InspectionZoneDTO, InspectionZoneVM> Map_InspectionZoneDTO_InspectionZoneVM =
          (i) => new InspectionZoneVM
          {
              InspectionTypeID = i.InspectionTypeID,
              InspectionZone = i.InspectionZone,
              SortOrder = i.SortOrder,
              DomainID = i.DomainID
          };

        /// <summary>
        /// Takes the full option and zone lists and keeps only the matching rows. With options for
        /// fields 3, 3 and 5 and a field whose InspectionFieldID is 3, InsCustomFieldOptions gets
        /// two entries. Zones are matched on InspectionTypeID, so every field of the same type gets
        /// the same zones. Each call scans both lists in full, and a null list makes Where throw
        /// ArgumentNullException.
        /// </summary>
        public static Func<InspectionCustomFieldDTO, List<InsCustomFieldOptionVM>, List<InspectionZoneVM>, InspectionCustomFieldVM>
            Map_InspectionCustomFieldDTO_InspectionCustomFieldVM =
             (i, customFieldOptions, inspectionZones) => new InspectionCustomFieldVM
             {
                 InspectionFieldID = i.InspectionFieldID,
                 InspectionFieldName = i.InspectionFieldName,
                 LabelCaption = i.LabelCaption,
                 ModifiedCaption = i.ModifiedCaption,
                 InspectionTypeID = i.InspectionTypeID,
                 FieldType = i.FieldType,
                 FieldDataType = i.FieldDataType,
                 AttributeDataType = i.AttributeDataType,
                 FieldLength = i.FieldLength,
                 IsMandatory = i.IsMandatory,
                 IsEditable = i.IsEditable,
                 Zone = i.Zone,
                 SortOrder = i.SortOrder,
                 IsHidden = i.IsHidden,
                 DomainID = i.DomainID,
                 ModifiedBy = i.ModifiedBy,
                 ModifiedDate = i.ModifiedDate,
                 AttributeSize = i.AttributeSize,
                 MinValue = i.MinValue,
                 MaxValue = i.MaxValue,
                 IsValidate = i.IsValidate,
                 InspectionFieldZoneID = i.InspectionFieldZoneID,
                 InsCustomFieldOptions = customFieldOptions.Where(t => t.InspectionFieldID == i.InspectionFieldID).ToList(),
                 InspectionZones = inspectionZones.Where(t => t.InspectionTypeID == i.InspectionTypeID).ToList()
             };


        /// <summary>
        /// Inverse of the option VM-to-DTO mapper; the same five fields are copied.
        /// </summary>
        public static Func<InsCustomFieldOptionDTO, InsCustomFieldOptionVM> Map_InsCustomFieldOptionDTO_InsCustomFieldOptionVM =
          (i) => new InsCustomFieldOptionVM
          {
              InspectionFieldID = i.InspectionFieldID,
              InspectionFieldOptionID = i.InspectionFieldOptionID,
              FieldOptionValue = i.FieldOptionValue,
              IsActive = i.IsActive,
              DomainID = i.DomainID
          };

        /// <summary>
        /// Unlike the DTO mapper above, this one does not filter the options: every item passed is
        /// converted, so the caller must pass only the options of this field. Caption and
        /// LabelCaption both take LabelCaption, Zone becomes DockZone and InspectionTypeID becomes
        /// AssesmentTypeID. The option mapper it calls is declared below; static initializers run
        /// in textual order, but the lambda reads that field only when it is invoked, after the
        /// type has fully initialized.
        /// </summary>
        public static Func<InspectionCustomFieldVM, List<InsCustomFieldOptionVM>, CustomFieldVM> Map_InspectionFieldVM_CustomFieldVM =
         (i, customFieldOptions) => new CustomFieldVM
         {
             FieldID = i.InspectionFieldID,
             FieldName = i.InspectionFieldName,
             LabelCaption = i.LabelCaption,
             Caption = i.LabelCaption,
             ModifiedCaption = i.ModifiedCaption,
             AssesmentTypeID = i.InspectionTypeID,
             FieldType = i.FieldType,
             FieldDataType = i.FieldDataType,
             FieldLength = i.FieldLength,
             IsMandatory = i.IsMandatory,
             IsEditable = i.IsEditable,
             DockZone = i.Zone,
             SortOrder = i.SortOrder,
             IsHidden = i.IsHidden,
             DomainID = i.DomainID,
             CustomFieldOptions = customFieldOptions.Select(v => Map_InsCustomFieldOptionVM_CustomFieldOptionVM(v)).ToList()
         };


        /// <summary>
        /// DomainID is not carried over, because only the ID, value and active flag are mapped.
        /// </summary>
        public static Func<InsCustomFieldOptionVM, CustomFieldOptionVM> Map_InsCustomFieldOptionVM_CustomFieldOptionVM =
          (i) => new CustomFieldOptionVM
          {
              FieldOptionID = i.InspectionFieldOptionID,
              FieldID = i.InspectionFieldID,
              FieldOptionValue = i.FieldOptionValue,
              IsActive = i.IsActive

          };

        /// <summary>
        /// Inverse of the zone DTO-to-VM mapper, with the same four fields.
        /// </summary>
        public static Func<InspectionZoneVM, InspectionZoneDTO> Map_InspectionZoneVM_InspectionZoneDTO =
          (i) => new InspectionZoneDTO
          {
              InspectionTypeID = i.InspectionTypeID,
              InspectionZone = i.InspectionZone,
              SortOrder = i.SortOrder,
              DomainID = i.DomainID
          };

        /// <summary>
        /// Fills only the listing columns; UniqueValue, ShapeFileId and Address stay unset, unlike
        /// the CommonAssetVM mapper below.
        /// </summary>
        public static Func<AssetListVM, InspectionAssetVM> Map_AssetListVM_InspectionAssetVM =
            (w) => new InspectionAssetVM
            {
                AssetID = w.AssetID,
                AssetName = w.AssetName,
                AssetNumber = w.AssetNumber,
                AMClass = w.AMClass,
                Department = w.Department,
                Category = w.Category
            };

        /// <summary>
        /// Also carries UniqueValue, ShapeFileId and Address, which AssetListVM does not supply.
        /// </summary>
        public static Func<CommonAssetVM, InspectionAssetVM> Map_CommonAssetVM_InspectionAssetVM =
          (c) => new InspectionAssetVM
          {
              AssetID = c.AssetID,
              AssetName = c.AssetName,
              AssetNumber = c.AssetNumber,
              UniqueValue = c.UniqueValue,
              ShapeFileId = c.ShapeFileId,
              Address = c.Address,
              Category = c.Category,
              AMClass = c.AMClass,
              Department = c.Department
          };

        #endregion
    }
}
