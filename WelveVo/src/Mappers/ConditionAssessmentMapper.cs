/*
 * Static delegate fields that turn condition assessment view models into a storage DTO and into
 * list view models, plus one asset view model into another. Each field is a Func assigned once
 * when the type initializes, and callers invoke it like a method or pass it to a LINQ Select. No
 * mapper reads state outside its argument. The DTO mapper also serializes the whole source view
 * model into one string, so fields the DTO lacks still travel with it.
 */
using WelveVo.Models.AssetInventory;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Mappers;
using WelveVo.Entities;
using WelveVo.Helpers;
using System;
using System.Linq;

namespace WelveVo.Mappers
{
    public class ConditionAssessmentMapper
    {
        #region Mappers from View Models to DTOs

        /// <summary>
        /// DepartmentID falls back to the parent division when no division is set: DivisionID null
        /// with ParentDivisionID 7 gives 7, while DivisionID 12 gives 12. ConditionAssesment holds
        /// the SerializationHelper output of the entire view model, not only the fields copied
        /// here.
        /// </summary>
        public static Func<ConditionAssessmentVM, ConditionAssesmentDTO> Map_ConditionAssesmentVM_ConditionAssesmentDTO =
            (c) => new ConditionAssesmentDTO
            {
                ID = c.ID,
                DomainID = c.DomainID,
                AssesmentID = c.AssesmentID,
                AssesmentTypeID = c.AssesmentTypeID,
                AssetID = c.AssetID,
                AssesmentDate = c.AssesmentDate,
                AssesmentNumber = c.AssesmentNumber,
                Supervisor = c.Supervisor,
                CAStatus = c.CAStatus,
                AssignedTo = c.AssignedTo,
                DepartmentID = c.DivisionID.HasValue ? c.DivisionID : c.ParentDivisionID,
                ConditionAssesment = SerializationHelper.Serialize(c),
            };

        #endregion

        #region Mappers from View Models to View Models

        /// <summary>
        /// Address is read through c.Asset with no null check, so the source must carry an Asset or
        /// the call throws NullReferenceException. Assigned and EmployeeName both take
        /// EmployeeName.
        /// </summary>
        public static Func<ConditionAssessmentVM, CAListVM> Map_ConditionAssesmentVM_ConditionAssesmentListVM =
            (c) => new CAListVM
            {
                ID = c.ID,
                AssesmentID = c.AssesmentID,
                AssesmentNumber = c.AssesmentNumber,
                AssesmentDate = c.AssesmentDate,
                AssetName = c.AssetName,
                CAStatus = c.CAStatus,
                CAStatusColor = c.CAStatusColor,
                AssesmentTypeName = c.AssesmentTypeName,
                Assigned = c.EmployeeName,
                SupervisorName = c.SupervisorName,
                EmployeeName = c.EmployeeName,
                ParentDivision = c.ParentDivision,
                ParentDivisionID = c.ParentDivisionID,
                DepartmentID = c.DepartmentID,
                DivisionID = c.DivisionID,
                Division = c.Division,
                ParentDepartment = c.ParentDepartment,
                ParentDepartmentID = c.ParentDepartmentID,
                Address = c.Asset.Address,
                Asset = c.Asset
            };

        /// <summary>
        /// Reads an AssetCAVM and builds a CAListVM, the reverse of the order in the field name.
        /// Only the summary columns are filled; ID, the people, the division fields and Asset are
        /// left unset.
        /// </summary>
        public static Func<AssetCAVM, CAListVM> Map_CAListVM_AssetCAVM =
         (s) => new CAListVM
         {
             AssesmentID = s.AssesmentID,
             AssesmentNumber = s.AssesmentNumber,
             AssesmentDate = s.AssessmentDate,
             AssetName = s.AssetName,
             AssesmentTypeName = s.AssesmentType,
             CAStatus= s.Status,
             CAStatusColor = s.StatusColor,
         };

        /// <summary>
        /// Copies the identifying and useful-life fields of the asset; any other AssetVM members
        /// keep their defaults.
        /// </summary>
        public static Func<CAAssetVM, AssetVM> Map_CAAssetVM_AssetVM =
            (c) => new AssetVM
            {
                AssetID = c.AssetID,
                AssetName = c.AssetName,
                InstallDate = c.InstallDate,
                AssessmentYear = c.AssessmentYear,
                Address = c.Address,
                RevisedUsefulLife = c.RevisedUsefulLife,
                UsefulLife = c.UsefulLife,
            };
        #endregion
    }
}
