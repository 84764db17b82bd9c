/*
 * Holds a domain's ID, name and user count, with the count kept as a string.
 */
namespace WelveVo.Models.Common
{
    public class DomainVM
    {
        public int DomainID { get; set; }
        public string DomainName { get; set; }
        public string NoofUsers { get; set; }
    }
}
