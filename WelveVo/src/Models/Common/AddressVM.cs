/*
 * Holds the parts of an address, contact numbers and optional coordinates, and gives one display
 * string through Address. County, Zip, phones, fax and email are stored but never used in that
 * string.
 */
using Newtonsoft.Json;

namespace WelveVo.Models.Common
{
    public class AddressVM
    {
        public int AddressID { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string AddressText { get; set; }
        /// <summary>
        /// When AddressText is null or empty, the getter builds the text from Address1, Address2,
        /// City, State and Country, in that order. Null or empty parts are skipped and each added
        /// part after Address1 gets a leading space. For example, Address1 "12 Main St", City
        /// "Springfield" and Country "US" give "12 Main St Springfield US". With Address1 empty and
        /// Address2 "Suite 4", the result starts with a space. If every part is empty, the result
        /// is "".
        /// </summary>
        public string Address { 
            get
            {
                if (string.IsNullOrEmpty(AddressText))
                {
                    string address = "";
                    if (Address1 != "" && Address1 != null)
                    {
                        address += Address1;
                    }
                    if (Address2 != "" && Address2 != null)
                    {
                        address += " " +Address2;
                    }
                    if (City != "" && City != null)
                    {
                        address += " " + City;
                    }
                    if (State != "" && State != null)
                    {
                        address += " " + State;
                    }
                    if (Country != "" && Country != null)
                    {
                        address += " " + Country;
                    }
                    return address;
                }
                else
                    return AddressText;
            } 
            // The setter writes AddressText, so after a non-empty assignment the getter returns
            // that text as given. Assigning null or "" brings back the built string.
            set
            {
                AddressText = value;
            }
        }
    }
}
