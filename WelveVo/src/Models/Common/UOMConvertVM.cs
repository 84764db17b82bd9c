/*
 * Holds one unit conversion pair, ConvFrom to ConvTo, with a float ConvValue.
 */
namespace WelveVo.Models.Common
{
    public class UOMConvertVM
    {
        public int UOMConvID { get; set; }
        public string ConvFrom { get; set; }
        public string ConvTo { get; set; }
        public float ConvValue { get; set; }
    }
}
