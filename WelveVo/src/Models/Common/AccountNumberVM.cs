/*
 * Account number lookup item whose ToString returns AccountNumber, so it displays as the bare
 * number, or null if unset.
 */
namespace WelveVo.Models.Common
{
    public  class AccountNumberVM
    {
        public int AccountNumberID { get; set; }
        public string AccountNumber { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return AccountNumber;
        }
    }
}
