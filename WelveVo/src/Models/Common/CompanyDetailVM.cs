/*
 * Holds one company's contact and address details together with the list of its domains.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class CompanyDetailVM
    {
        /// <summary>
        /// Creates an empty Domains list so callers can add to it without a null check; the setter
        /// can still replace it or set it to null.
        /// </summary>
        public CompanyDetailVM()
        {
            Domains = new List<DomainVM>();
        }

        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string CompanyCode { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public bool? IsActive { get; set; }
        public string ContactPerson { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string WebSite { get; set; }
        /// <summary>
        /// Kept as a string, not a number, like the field of the same name on DomainVM.
        /// </summary>
        public string NoofUsers { get; set; }

        public List<DomainVM> Domains { get; set; }
    }
}
