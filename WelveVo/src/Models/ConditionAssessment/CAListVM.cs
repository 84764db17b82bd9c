/*
 * Describes one row of a condition assessment list: IDs, number and date, asset and people names,
 * status text and colour, and the department and division hierarchy. Address and Asset are nested
 * view models that stay null until assigned; ShowCABrief is a stored flag with no logic behind it
 * here.
 */
using Newtonsoft.Json;
using System;

namespace WelveVo.Models.ConditionAssessment
{
    public class CAListVM
    {
        public CAListVM()
        { }
        /// <summary>
        /// ID and AssesmentID are separate properties, and nothing in this class keeps them equal.
        /// </summary>
        public int ID { get; set; }
        public int AssesmentID { get; set; }
        public string AssesmentNumber { get; set; }
        public DateTime? AssesmentDate{ get; set; }
        public string AssetName { get; set; }
        public string SupervisorName { get; set; }

        public string AssesmentTypeName { get; set; }
        public string Assigned { get; set; }
        public string UniqueValue { get; set; }
        public double? ShapeFileId { get; set; }
        public string Comments { get; set; }
        public int? Supervisor { get; set; }

        public string CAStatus { get; set; }
        public Common.AddressVM Address { get; set; }
        public string CAStatusText { get; set; }
        public string EmployeeName { get; set; }
        public string CAStatusColor { get; set; }
        public CAAssetVM Asset { get; set; }

        public int? DepartmentID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }
        public string ParentDivision { get; set; }

        public string Division { get; set; }
        public string ParentDepartment { get; set; }
        public int? ParentDepartmentID { get; set; }
        public bool ShowCABrief { get; set; }
    }
}
