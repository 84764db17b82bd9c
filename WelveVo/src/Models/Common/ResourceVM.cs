/*
 * Resource line for an entity, holding the resource and its role, units, pay type, costs, date,
 * asset and trip. Clone uses MemberwiseClone, and since every member is a string or a value type,
 * the copy can be changed without affecting the original. TotalCost is stored here, not computed
 * from Units and UnitCost.
 */
using System;

namespace WelveVo.Models.Common
{
    public class ResourceVM
    {
        public ResourceVM()
        {
        }

        public int EntityID { get; set; }
        public int EntityResourceID { get; set; }
        public string ResourceType { get; set; }
        public int ResourceID { get; set; }
        public int? ResourceRoleID { get; set; }
        public string ResourceRole { get; set; }
        public string ResourceName { get; set; }
        public double? Units { get; set; }
        public string PayType { get; set; }
        public double? OriginalEstimatedUnits { get; set; }
        public double? EstimatedUnits { get; set; }
        public double? UnitCost { get; set; }
        public double? TotalCost { get; set; }
        public DateTime? ResourceDate { get; set; }
        public string AssetName { get; set; }
        public int? AssetID { get; set; }
        public string Comments { get; set; }

        public bool IsRole { get; set; }

        public int? TripID { get; set; }

        public string TripName { get; set; }

        public ResourceVM Clone()
        {
            return (ResourceVM)MemberwiseClone();
        }
    }
}
