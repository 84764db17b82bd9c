/*
 * Links a customer and an optional address to one service request.
 */
namespace WelveVo.Models.ServiceRequest
{
    using WelveVo.Models.Common;

    public class SRCustomerVM
    {
        public int SRCustomerID { get; set; }
        public int SRID { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string Customer { get; set; }
        public bool IncidentAddress { get; set; }
        public int? AddressID { get; set; }
        public CustomerAddressVM Address { get; set; }
        public int? CustomerID { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same Address object, so changes to it show in both.
        /// </summary>
        public SRCustomerVM Clone()
        {
            return (SRCustomerVM)this.MemberwiseClone();
        }
    }
}
