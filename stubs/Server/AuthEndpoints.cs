// Stand-in for the product's web API: sign-in and account calls of AuthService
// (/api/authentication/...). A stand-in, data in memory. The licence check stays in force: valid
// credentials always answer code "3" (licence expired), wrong ones code "4"; no path answers "1".
// Work past the log-in begins from a session written into the app's preferences (see README.md).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Models;
using WelveVo.Models.Common;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class AuthEndpoints
    {
        public const string LicenceExpired = "3";
        public const string IncorrectCredentials = "4";

        public static void Map(WebApplication app, Store store)
        {
            // ApiService.GetAuthenticationToken: GET Login?username=&password= -> LoginResultVM.
            app.MapGet("/api/authentication/Login", (HttpRequest request) =>
            {
                string username = request.Query["username"], password = request.Query["password"];
                var user = store.FindUser(username);
                var valid = user != null && user.Password == password;
                return Json(new LoginResultVM { Success = false, Code = valid ? LicenceExpired : IncorrectCredentials, Username = username });
            });

            // AuthService.ForgotPassword: MUserEmailVM -> the user's security question.
            app.MapPost("/api/authentication/forget-password", async (HttpRequest request) =>
            {
                var email = await Body<MUserEmailVM>(request);
                var user = store.FindUser(email?.Username);
                if (user == null)
                    return Json(new UserSecurityQuestionVM { UserName = email?.Username, StatusCode = SecurityQuestionStatusCode.USERNAMENOTFOUND });
                if (string.IsNullOrEmpty(user.PasswordQuestion))
                {
                    Console.WriteLine($"[server] mail to {user.Email}: password reminder (stand-in: no mail is sent)");
                    return Json(new UserSecurityQuestionVM { UserName = user.UserName, StatusCode = SecurityQuestionStatusCode.PASSWORDEMAILSENT });
                }
                return Json(new UserSecurityQuestionVM { UserName = user.UserName, PasswordQuestion = user.PasswordQuestion, StatusCode = SecurityQuestionStatusCode.SECURITYQUESTIONPRESENT });
            });

            // AuthService.ResetPassword: the question sent back with the answer.
            app.MapPost("/api/authentication/security-question", async (HttpRequest request) =>
            {
                var answer = await Body<UserSecurityQuestionVM>(request) ?? new UserSecurityQuestionVM();
                var user = store.FindUser(answer.UserName);
                answer.StatusCode = user == null ? SecurityQuestionStatusCode.USERNAMENOTFOUND
                    : !string.Equals(user.PasswordAnswer, answer.PasswordAnswer?.Trim(), StringComparison.OrdinalIgnoreCase) ? SecurityQuestionStatusCode.INVALIDANSWER
                    : SecurityQuestionStatusCode.RESETPASSWORDSUCCESS;
                if (answer.StatusCode == SecurityQuestionStatusCode.RESETPASSWORDSUCCESS)
                    Console.WriteLine($"[server] mail to {user.Email}: password reset (stand-in: no mail is sent, the password is unchanged)");
                answer.PasswordAnswer = null;
                return Json(answer);
            });

            // AuthService.ChangePassword: MResetUserPasswordVM for the UserID a code-"6" log-in stored.
            app.MapPost("/api/authentication/reset-password", async (HttpRequest request) =>
            {
                var reset = await Body<MResetUserPasswordVM>(request) ?? new MResetUserPasswordVM();
                var user = store.Users.FirstOrDefault(u => u.UserID == reset.UserID);
                var password = reset.NewPassword ?? string.Empty;
                if (user == null)
                    reset.StatusCode = ResetPasswordStatusCode.USERNOTFOUND;
                else if (password.Length < 8)
                    reset.StatusCode = ResetPasswordStatusCode.PASSWORDLENGTHERROR;
                else if (password != reset.ConfirmPassword || !password.Any(char.IsLetter) || !password.Any(char.IsDigit))
                    reset.StatusCode = ResetPasswordStatusCode.STRONGPASSWORDERROR;
                else
                {
                    user.Password = password;
                    reset.StatusCode = ResetPasswordStatusCode.RESETPASSWORDSUCCESS;
                }
                reset.StatusMessages = new[] { reset.StatusCode switch
                {
                    ResetPasswordStatusCode.USERNOTFOUND => "User not found.",
                    ResetPasswordStatusCode.PASSWORDLENGTHERROR => "The password must have at least 8 characters.",
                    ResetPasswordStatusCode.STRONGPASSWORDERROR => "The password must match its confirmation and hold letters and digits.",
                    _ => "Your password has been changed."
                } }.ToList();
                reset.NewPassword = reset.ConfirmPassword = null;
                return Json(reset);
            });

            app.MapGet("/api/authentication/company-adfs-info", () => Json(new CompanyADFSVM { ADFSEnabled = false }));

            app.MapGet("/api/authentication/Logout", (HttpContext context) =>
            {
                var session = Session.Of(context);
                store.LoggedInUsers.RemoveAll(u => u.UserID == session.User.UserID && u.DomainID == session.DomainID);
                return Json("Logged out");
            });

            // AuthService.ChangeDomain: a new token for the domain (GetAsync<string>).
            app.MapGet("/api/authentication/ChangeDomain", (HttpContext context) =>
            {
                var session = Session.Of(context);
                int.TryParse(context.Request.Query["domainID"], out var domainID);
                if (!session.User.DomainIDs.Contains(domainID) || store.Company.Domains.All(d => d.DomainID != domainID))
                    return Fail("Domain not Assigned.");
                return Json(store.NewToken(session.User, domainID));
            });

            // AuthService.RemoveLoggedInUser: frees the user's seat in the caller's domain, answers who is left.
            app.MapGet("/api/authentication/RemoveUser", (HttpContext context) =>
            {
                var session = Session.Of(context);
                int.TryParse(context.Request.Query["userId"], out var userId);
                store.LoggedInUsers.RemoveAll(u => u.UserID == userId && u.DomainID == session.DomainID);
                return Json(store.LoggedInUsers.Where(u => u.DomainID == session.DomainID).ToList());
            });
        }
    }
}
