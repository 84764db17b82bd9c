/*
 * Holds one vendor or contractor with its rate, type, contact, role link, division placement and
 * sites.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class VendorContractorVM
    {
        public int VendorID { get; set; }
        public string VendorNumber { get; set; }
        public string VendorName { get; set; }
        public bool? IsActive { get; set; }
        /// <summary>
        /// Nullable, so an unset rate is null rather than zero.
        /// </summary>
        public double? HourlyRate { get; set; }
        public string VendorType { get; set; }
        public string ContactName { get; set; }
        public int DomainID { get; set; }
        public int? ResourceRoleID { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }

        /// <summary>
        /// Not initialised, so VendorSites stays null until a list is assigned.
        /// </summary>
        public List<VendorSiteVM> VendorSites { get; set; }
    }
}
