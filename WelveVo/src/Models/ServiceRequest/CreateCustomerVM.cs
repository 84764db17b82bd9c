/*
 * Carries a common customer record and its SRCustomerVM together as one payload.
 */
namespace WelveVo.Models.ServiceRequest
{
    public class CreateCustomerVM
    {
        public CreateCustomerVM() { }
        public Common.CustomerVM Customer { get; set; }
        public SRCustomerVM SRCustomer { get; set; }
    }
}
