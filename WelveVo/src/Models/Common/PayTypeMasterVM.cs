/*
 * Holds one pay type for a module, together with its PayTypeVM entries of record IDs and pay
 * rates.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class PayTypeMasterVM
    {
        public int ID { get; set; }
        public int PayTypeMasterID { get; set; }
        public string PayTypeModule { get; set; }
        public string PayType { get; set; }
        public bool? IsDefault { get; set; }
        public int? DomainID { get; set; }
        /// <summary>
        /// Left null until assigned, and any sequence type can be stored here.
        /// </summary>
        public IEnumerable<PayTypeVM> PayTypes { get; set; }
        /// <summary>
        /// Displays as the PayType string.
        /// </summary>
        public override string ToString()
        {
            return this.PayType;
        }
        public int? SortOrder { get; set; }
    }
}
