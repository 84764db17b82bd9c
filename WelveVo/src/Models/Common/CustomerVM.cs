/*
 * Customer record with a list of addresses; CustomerAddressVM adds a computed Address string built
 * from its parts. CustomerAddress is not initialised, so it is null until assigned.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class CustomerVM
    {
        public int CustomerID { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerLastName { get; set; }

        public string CustomerFirstName { get; set; }

        public string CompanyName { get; set; }

        public string CustomerType { get; set; }

        public string APNNumber { get; set; }

        /// <summary>
        /// StatusValue and Status are separate members; nothing here keeps the bool and the text in
        /// step.
        /// </summary>
        public bool StatusValue { get; set; }

        public string CustomerName { get; set; }

        public bool IsSelected { get; set; }

        public string Status { get; set; }

        public List<CustomerAddressVM> CustomerAddress { get; set; }
    }

    public class CustomerAddressVM
    {
        public int CustomerAddressID { get; set; }
        public int AddressID { get; set; }

        public string AddressType { get; set; }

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

        public bool ValidateAddress { get; set; }

        public string AccountNo { get; set; }

        public string PropertyNo { get; set; }

        public string Notes { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Joins Address1, Address2, City, State and Country in that order, skipping null or empty
        /// parts and putting one space before each part after Address1. County, Zip and the contact
        /// fields are left out. For example, Address1 "A1", Address2 empty, City "C", State "S" and
        /// Country null give "A1 C S". All parts empty gives "". If Address1 is empty but a later
        /// part is present, the result starts with a space. Parts made only of spaces are kept.
        /// </summary>
        public string Address
        {
            get
            {
                string address = "";

                if (Address1 != "" && Address1 != null)
                {
                    address = address + Address1;
                }
                if (Address2 != "" && Address2 != null)
                {
                    address = address + " " + Address2;
                }
                if (City != "" && City != null)
                {
                    address = address + " " + City;
                }
                if (State != "" && State != null)
                {
                    address = address + " " + State;
                }
                if (Country != "" && Country != null)
                {
                    address = address + " " + Country;
                }
                return address;
            }
        }
    }
}
