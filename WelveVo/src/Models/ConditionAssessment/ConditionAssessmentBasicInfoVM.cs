/*
 * Carries the editable header fields of a condition assessment, which
 * ConditionAssessmentVM.UpdateBasicInfo copies onto a full assessment. The date is kept as text
 * and parsed there. The detail list has no default and stays null until set.
 */
using System.Collections.Generic;

namespace WelveVo.Models.ConditionAssessment
{
    public class ConditionAssessmentBasicInfoVM
    {
        public ConditionAssessmentBasicInfoVM()
        { }

        public int ID { get; set; }
        public int AssesmentID { get; set; }
        public string AssesmentNumber { get; set; }

        public int AssetID { get; set; }

        /// <summary>
        /// Must be text that DateTime.Parse accepts under the current culture, because
        /// UpdateBasicInfo parses it with no fallback. Null throws ArgumentNullException.
        /// </summary>
        public string AssesmentDate { get; set; }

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

        /// <summary>
        /// UpdateBasicInfo does not copy DepartmentID, ParentDepartment, ParentDepartmentID,
        /// AssetName, CAStatusColor, DomainID, ID, AssesmentID or CAAssesmentDetails.
        /// </summary>
        public int? DepartmentID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }

        public string ParentDivision { get; set; }

        public string Division { get; set; }
        public string ParentDepartment { get; set; }
        public int? ParentDepartmentID { get; set; }

        public IList<AssessmentDetailVM> CAAssesmentDetails { get; set; }
    }
}
