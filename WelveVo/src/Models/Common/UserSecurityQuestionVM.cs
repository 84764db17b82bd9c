/*
 * Pairs a user name with a password question and answer, plus a status code; data only, with no
 * logic.
 */
namespace WelveVo.Models.Common
{
    public class UserSecurityQuestionVM
    {
        public string UserName { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public SecurityQuestionStatusCode StatusCode { get; set; }
    }
}
