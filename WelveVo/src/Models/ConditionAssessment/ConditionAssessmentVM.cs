/*
 * Holds a full condition assessment: header data, the assessed asset, linked work orders,
 * condition details, custom fields, comments, an error message and a number-updated flag. The
 * constructor creates empty detail, custom field and comment lists, while Asset, WorkOrders and
 * nonSelectableIds start null. UpdateBasicInfo overwrites header fields from a
 * ConditionAssessmentBasicInfoVM in place and returns the same instance, so calls can be chained.
 */
using WelveVo.Entities;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WelveVo.Models.ConditionAssessment
{
    public class ConditionAssessmentVM
    {
        public ConditionAssessmentVM()
        {
            CAAssessmentDetails = new List<AssessmentDetailVM>();
            CustomFields = new List<CustomFieldVM>();
            CommentsVM = new List<CommentsVM>();
        }

        public int ID { get; set; }

        public int AssesmentID { get; set; }
        public string AssesmentNumber { get; set; }

        public int AssetID { get; set; }

        /// <summary>
        /// Not nullable, so an assessment whose date was never set reads DateTime.MinValue.
        /// </summary>
        public DateTime AssesmentDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public int AssesmentTypeID { get; set; }
        public string AssesmentTypeName { get; set; }

        public int? AssignedTo { get; set; }

        public int DomainID { get; set; }

        public string Comments { get; set; }

        public string AssetName { get; set; }

        public string EmployeeName { get; set; }
        public string SupervisorName { get; set; }
        public int? Supervisor { get; set; }
        public string CAStatus { get; set; }

        public string CAStatusColor { get; set; }

        public int? DepartmentID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }

        public string ParentDivision { get; set; }

        public string Division { get; set; }
        public string ParentDepartment { get; set; }
        public int? ParentDepartmentID { get; set; }

        public CAAssetVM Asset { get; set; }

        public IEnumerable<WorkOrderListVM> WorkOrders { get; set; }

        public IList<int> nonSelectableIds { get; set; }

        public IList<AssessmentDetailVM> CAAssessmentDetails { get; set; }

        public IList<CustomFieldVM> CustomFields { get; set; }

        public IEnumerable<CommentsVM> CommentsVM { get; set; }

        public string ErrorMessage { get; set; }
        public bool IsNumberUpdated { get; set; }

        /// <summary>
        /// Copies fifteen header fields. ID, AssesmentID, DomainID, AssetName, CAStatusColor, the
        /// department fields and all the lists keep their current values. The source's
        /// CAAssesmentDetails list is not merged into CAAssessmentDetails.
        /// </summary>
        public ConditionAssessmentVM UpdateBasicInfo(ConditionAssessmentBasicInfoVM conditionAssesmentInfoVM)
        {
            this.AssetID = conditionAssesmentInfoVM.AssetID;
            this.AssesmentNumber = conditionAssesmentInfoVM.AssesmentNumber;
            this.AssignedTo = conditionAssesmentInfoVM.AssignedTo;
            // DateTime.Parse uses the current thread culture, so "03/04/2024" is 3 April under
            // en-GB but March 4 under en-US. Null throws ArgumentNullException and unparsable text
            // throws FormatException, leaving the three fields assigned above already changed.
            this.AssesmentDate = DateTime.Parse(conditionAssesmentInfoVM.AssesmentDate);
            this.CAStatus = conditionAssesmentInfoVM.CAStatus;
            this.AssesmentTypeID = conditionAssesmentInfoVM.AssesmentTypeID;
            this.AssesmentTypeName = conditionAssesmentInfoVM.AssesmentTypeName;
            this.ParentDivisionID = conditionAssesmentInfoVM.ParentDivisionID;
            this.ParentDivision = conditionAssesmentInfoVM.ParentDivision;
            this.DivisionID = conditionAssesmentInfoVM.DivisionID;
            this.Division = conditionAssesmentInfoVM.Division;
            this.Supervisor = conditionAssesmentInfoVM.Supervisor;
            this.EmployeeName = conditionAssesmentInfoVM.EmployeeName;
            this.Comments = conditionAssesmentInfoVM.Comments;
            this.SupervisorName = conditionAssesmentInfoVM.SupervisorName;
            return this;
        }
    }
}
