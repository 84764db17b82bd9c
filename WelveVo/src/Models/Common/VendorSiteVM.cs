/*
 * Holds one vendor site's ID, number and AddressVM address.
 */
namespace WelveVo.Models.Common
{
    public class VendorSiteVM
    {
        public int VendorSiteID { get; set; }
        public string VendorSiteNumber { get; set; }
        public AddressVM Address { get; set; }
    }
}
