/*
 * Pairs a record ID with a pay rate; it is the element type of PayTypeMasterVM.PayTypes.
 */
namespace WelveVo.Models.Common
{
    public class PayTypeVM
    {
        public int RecordID { get; set; }
        public double PayRate { get; set; }
    }
}
