/*
 * Summarises an asset for condition assessment. It holds identity, install date, assessment year,
 * an AddressVM location, class, category, department and image ID. It also holds optional
 * condition, probability and risk indexes and useful-life values. It is data only: no index is
 * computed here, and Address stays null until assigned.
 */
using Newtonsoft.Json;
using System;

namespace WelveVo.Models.ConditionAssessment
{
    public class CAAssetVM
    {
        public CAAssetVM()
        { }

        public int AssetID { get; set; }
        public string AssetName { get; set; }
        public string AssetNumber { get; set; }
        public string UniqueValue { get; set; }
        public DateTime? InstallDate { get; set; }
        public int AssessmentYear { get; set; }
        public double? ShapeFileId { get; set; }
        public Common.AddressVM Address { get; set; }
        public string AMClass { get; set; }
        public int ClassID { get; set; }
        public string Category { get; set; }
        public int? CategoryID { get; set; }
        public string Department { get; set; }
        public int ImageId { get; set; }

        public double? AssetConditionIndex { get; set; }
        public double? AssetProbabilityIndex { get; set; }
        public double? AssetRiskIndex { get; set; }
        public int? RevisedUsefulLife { get; set; }
        public int? UsefulLife { get; set; }
    }
}
