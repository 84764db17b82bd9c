/*
 * Records one condition's value within an assessment, linked by AssesmentID and ConditionID, with
 * optional weighted, previous and average index values and notes. Condition can hold the full
 * AssesmentConditionVM; no code here computes the weighted figures.
 */
namespace WelveVo.Models.ConditionAssessment
{
    public class AssessmentDetailVM
    {
        public AssessmentDetailVM()
        { }

        public int AssesmentDetailID { get; set; }
        public int AssesmentID { get; set; }
        public int ConditionID { get; set; }
        public double? ConditionValue { get; set; }
        public double? WeightedACI { get; set; }
        public double? PreviousACI { get; set; }
        public string Notes { get; set; }

        public AssesmentConditionVM Condition { get; set; }
        public double? AverageWeightedACI { get; set; }
    }
}
