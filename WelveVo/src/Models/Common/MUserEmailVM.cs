/*
 * Carries a single user name string; data only, with no logic.
 */
namespace WelveVo.Models.Common
{
    public class MUserEmailVM
    {
        public string Username { get; set; }
    }
}
