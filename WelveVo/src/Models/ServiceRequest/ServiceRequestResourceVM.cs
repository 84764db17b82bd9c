/*
 * Records one resource charged to a service request, with its units, unit cost and total cost.
 */
namespace WelveVo.Models.ServiceRequest
{
    using System;

    public class ServiceRequestResourceVM
    {
        public ServiceRequestResourceVM() { }
        public int SRResourceID { get; set; }
        public int SRID { get; set; }
        public string ResourceType { get; set; }
        public int ResourceID { get; set; }
        public string UOM { get; set; }
        public double? Units { get; set; }
        public string PayType { get; set; }
        public double? UnitCost { get; set; }
        /// <summary>
        /// Stored as given; nothing here computes it from Units and UnitCost.
        /// </summary>
        public double? TotalCost { get; set; }
        public DateTime? ResourceDate { get; set; }
        /// <summary>
        /// Nullable, so null is a state apart from false.
        /// </summary>
        public bool? IsSubmitted { get; set; }
        public string ResourceName { get; set; }
        public string AssetName { get; set; }
    }
}
