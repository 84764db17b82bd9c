/*
 * Carries a user ID, a new password and its confirmation, plus a status code and message list for
 * the outcome. StatusMessages has no default and is null until set.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class MResetUserPasswordVM
    {
        public int UserID { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }

        public ResetPasswordStatusCode StatusCode { get; set; }
        public List<string> StatusMessages { get; set; }
    }
}
