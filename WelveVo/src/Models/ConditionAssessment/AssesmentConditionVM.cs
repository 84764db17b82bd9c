/*
 * Describes one assessment condition: name, type links, tooltip, and optional scale, weightage and
 * sort order. PrevCAModifiedDate is not nullable, so it reads DateTime.MinValue when never set.
 */
using System;

namespace WelveVo.Models.ConditionAssessment
{
    public class AssesmentConditionVM
    {
        public AssesmentConditionVM()
        { }
        public int ConditionID { get; set; }
        public string ConditionName { get; set; }
        public int? AssesmentTypeID { get; set; }
        public int ConditionTypeID { get; set; }
        public string ToolTip { get; set; }
        public int? Scale { get; set; }
        public double? Weightage { get; set; }
        public int? SortOrder { get; set; }

        public int DomainID { get; set; }
        public DateTime PrevCAModifiedDate { get; set; }
    }
}
