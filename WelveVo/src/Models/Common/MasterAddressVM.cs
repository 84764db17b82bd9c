/*
 * Holds one address with zip, city and extra info.
 */
namespace WelveVo.Models.Common
{
    public class MasterAddressVM
    {
        public int MasterAddressID { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string MiscInfo { get; set; }

        /// <summary>
        /// Displays as the Address string alone, so zip and city do not appear.
        /// </summary>
        public override string ToString()
        {
            return this.Address;
        }
    }
}
