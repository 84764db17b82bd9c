/*
 * Holds the fields needed to create one NS part, including vendor, vendor site, class and account
 * links.
 */
namespace WelveVo.Models.Warehouse
{

    public class NSPartCreateVM
    {
        public int NSPartID { get; set; }
        public string NSPartName { get; set; }
        public string NSPartNumber { get; set; }
        public bool IsActive { get; set; }
        public string UOM { get; set; }
        public int? VendorID { get; set; }
        public int? VendorSiteID { get; set; }
        /// <summary>
        /// Two separate flags about auto numbering; nothing here links them.
        /// </summary>
        public bool IsAutoNumberAdded { get; set; }
        public bool IsAutonumberExists { get; set; }
        public string AccountNumber { get; set; }
        public int? ClassID { get; set; }
    }
}
