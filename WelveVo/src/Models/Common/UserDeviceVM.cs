/*
 * Holds one device registration for a user: player ID, token, enabled flag and optional device
 * type.
 */
namespace WelveVo.Models.Common
{
    public class UserDeviceVM
    {
        public UserDeviceVM()
        {
        }

        public int UserDeviceID { get; set; }
        public string PlayerID { get; set; }
        public string Token { get; set; }
        public int UserID { get; set; }
        public bool IsEnabled { get; set; }
        public int? DeviceType { get; set; }
    }
}
