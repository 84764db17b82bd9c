/*
 * Holds one trip's ID and name together with its WOID.
 */
namespace WelveVo.Models.Common
{
    public class TripVM
    {
        public int TripID { get; set; }
        public int WOID { get; set; }
        public string TripName { get; set; }
    }
}
