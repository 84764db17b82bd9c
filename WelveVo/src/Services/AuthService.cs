/*
 * Handles sign-in and session state by calling ApiService endpoints and saving the results in
 * Xamarin.Essentials Preferences and SecureStorage. Those stored values are the state that the
 * other methods read back. LogIn turns a server result code into either stored session values or a
 * message in Config.LOGIN_STATUS. LogInWithADFS gets its result from a separate token call and
 * passes it into LogIn, so both paths write the same keys. Authenticate renews the token from the
 * stored username and password, so it depends on an earlier successful LogIn. The max-user checks
 * compare the server's logged-in user list with the domain's limit and record the outcome in
 * isMaxUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace WelveVo.Services
{
    public class AuthService
    {
        /// <summary>
        /// Holds the shared instance that Instance creates on first access.
        /// </summary>
        private static AuthService _Instance;

        private readonly ApiService apiService; 

        public static AuthService Instance
        {
            get 
            {
                // The first read creates the instance and later reads return that same object; the
                // constructor is public, so other instances can still be made directly.
                if (_Instance == null)
                {
                    _Instance = new AuthService();
                }
                return _Instance;
            }
        }

        public AuthService()
        {
            // Every request from this class goes through ApiService's shared instance.
            apiService = ApiService.Instance;
        }

        /// <summary>
        /// Login
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> LogIn(string username, string password, LoginResultVM loginResult = null)
        {
            try
            {
                // When Config.IS_OFFLINE is set, no request is sent: only IsAuthenticated is set,
                // and no token, username or domain is stored.
                if (Config.IS_OFFLINE) // for Testing Purpose only
                {
                    Preferences.Set("IsAuthenticated", true);
                    return true;
                }
                
                if (QuarevikAMConnectivity.IsConnected())
                {
                    // A caller that already holds a server result, as LogInWithADFS does, passes
                    // it in so that no second token request is made; otherwise the username and
                    // password are sent to get one.
                    if (loginResult == null)
                    {
                        loginResult = await apiService.GetAuthenticationToken(username, password); //LoginResultVM = Login(Code,message) + Token(AccessToken) + CompanyCode + SessionTimeout
                    }

                    // A null Code reaches the default branch, because a switch on a null string
                    // matches no case.
                    switch (loginResult.Code)
                    {
                        case "1": // Success
                            // This must run before Username and CompanyCode are overwritten below,
                            // because it compares the new values with the stored ones. Example:
                            // stored Username is "user1" and the new one is "user2", so
                            // DomainCached becomes false and CheckMaxUser is skipped.
                            CheckExistingCredentials(username, loginResult.CompanyCode);
                            Preferences.Set("Token", loginResult.Token);
                            Preferences.Set("Username", username);
                            // A null password is stored as an empty string. Removing the
                            // Preferences copy next leaves SecureStorage as the only place
                            // GetStoredPassword finds it.
                            await SecureStorage.SetAsync("Password", password ?? string.Empty);
                            Preferences.Remove("Password");
                            Preferences.Set("IsAuthenticated", true);
                            Preferences.Set("CompanyCode", loginResult.CompanyCode);
                            Preferences.Set("SessionTimeout", loginResult.SessionTimeout);
                            Preferences.Set("LanguageCode", loginResult.LanguageCode);
                            // Int32.Parse throws if DomainID is null or not numeric; the keys set
                            // above stay set in that case.
                            Preferences.Set("DomainID", Int32.Parse(loginResult.DomainID));
                            Preferences.Set("DomainName", loginResult.DomainName);

                            // The max-user check runs only while DomainCached is still true, which
                            // needs the same username and company code as the stored ones.
                            if (Preferences.Get("DomainCached", false))
                                await CheckMaxUser();
                            return true;
                        case "3": //License Expired
                            // Each failure code puts the matching LOGIN_MESSAGES entry into
                            // Config.LOGIN_STATUS for the caller to read, and stores no token.
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["LICENSE_EXPIRED"];
                            return false;

                        case "4": //Invalid Username/Password
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["INCORRECT_USERNAME_PASSWORD"];
                            return false;

                        case "5": //No Permissions
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["NO_PERMISSIONS"];
                            return false;

                        case "6": //reset password
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["RESET_PASSWORD"];
                            // This code, unlike the other failures, also keeps the returned UserId
                            // in Preferences.
                            Preferences.Set("UserID", loginResult.UserId);
                            return false;

                        case "7": //In Active User
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["INACTIVE_USER"];
                            return false;

                        case "8": //Blocked User
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["ACCOUNT_LOCKED"];
                            return false;

                        case "9": //Password Interval has expired
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["PASSWORD_INTERVAL"];
                            return false;

                        case "10": // Not Registered
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["NOT_REGISTERED"];
                            return false;

                        case "11":  //adfs flag
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["ADFS_ACCOUNT"];
                            return false;

                        default: //Invalid Credentials
                            Config.LOGIN_STATUS = Config.LOGIN_MESSAGES["LOGIN_FAILED"];
                            return false;
                    }
                }
                else { throw new QuarevikAMConnectivityException(); }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To Get User Security Questions
        /// </summary>
        /// <param name="emailVM"></param>
        /// <returns></returns>
        public async Task<UserSecurityQuestionVM> ForgotPassword(MUserEmailVM emailVM)
        {
            try
            {

                var JSONObject = JsonConvert.SerializeObject(emailVM);

                // The full URL is built from Config.PROTOCOL, the stored ServerUrl and the path,
                // and sent through ExternalPostAsync. Most other calls pass a relative path to
                // GetAsync or PostAsync. If no ServerUrl is stored, the URL has only the protocol
                // and the path.
                return await apiService.ExternalPostAsync<UserSecurityQuestionVM>(Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty) + "/api/authentication/forget-password", JSONObject);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To Validate Security Answer 
        /// </summary>
        /// <param name="userSecurityQuestionVM"></param>
        /// <returns></returns>
        public async Task<UserSecurityQuestionVM> ResetPassword(UserSecurityQuestionVM userSecurityQuestionVM)
        {
            try
            {

                var JSONObject = JsonConvert.SerializeObject(userSecurityQuestionVM);

                // Posts the answered security question to the same server as ForgotPassword and
                // returns the server's reply object.
                return await apiService.ExternalPostAsync<UserSecurityQuestionVM>(Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty) + "/api/authentication/security-question", JSONObject);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To Reset User Password
        /// </summary>
        /// <param name="resetPwd"></param>
        /// <returns></returns>
        public async Task<MResetUserPasswordVM> ChangePassword(MResetUserPasswordVM resetPwd)
        {
            try
            {
                var JSONObject = JsonConvert.SerializeObject(resetPwd);

                // Same URL construction as ForgotPassword, posting the serialized reset model and
                // returning the server's reply.
                return await apiService.ExternalPostAsync<MResetUserPasswordVM>(Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty) + "/api/authentication/reset-password", JSONObject);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task Authenticate()
        {
            try
            {
                if (Config.IS_OFFLINE) // for Testing Purpose only
                {
                    Preferences.Set("IsAuthenticated", true);
                    return;
                }

                if (QuarevikAMConnectivity.IsConnected())
                {
                    // Uses the Username and password saved by LogIn. Unlike LogIn, it stores the
                    // returned token and domain without branching on Code.
                    LoginResultVM loginResult = await apiService.GetAuthenticationToken(Preferences.Get("Username", string.Empty), await GetStoredPassword());

                    Preferences.Set("Token", loginResult.Token);
                    Preferences.Set("IsAuthenticated", true);
                    Preferences.Set("DomainID", Int32.Parse(loginResult.DomainID));
                    Preferences.Set("DomainName", loginResult.DomainName);
                    
                }
                else 
                {
                    // IsAuthenticated is cleared before throwing, so the stored flag shows that
                    // the session could not be renewed.
                    Preferences.Set("IsAuthenticated", false);

                    throw new QuarevikAMConnectivityException(); 
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads SecureStorage first. If that has no password but Preferences still holds a plain
        /// copy, the copy is moved into SecureStorage and deleted from Preferences, so later reads
        /// find it in SecureStorage. Returns an empty string when neither place has one.
        /// </summary>
        private static async Task<string> GetStoredPassword()
        {
            var password = await SecureStorage.GetAsync("Password");
            if (password == null && Preferences.ContainsKey("Password"))
            {
                password = Preferences.Get("Password", string.Empty);
                await SecureStorage.SetAsync("Password", password);
                Preferences.Remove("Password");
            }
            return password ?? string.Empty;
        }

        public void CheckExistingCredentials(string username, string companyCode)
        {
            try
            {
                // Missing stored values read as empty strings, so a first login with a non-empty
                // username clears DomainCached. This method only ever sets the flag to false.
                if (Preferences.Get("Username", string.Empty) != username || Preferences.Get("CompanyCode", string.Empty) != companyCode)
                {
                    Preferences.Set("DomainCached", false);
                }
            }
            catch(Exception) 
            {
                throw;
            }
        }

        /// <summary>
        /// Change Domain Using domainID
        /// </summary>
        /// <param name="domainID"></param>
        /// <returns></returns>
        public async Task ChangeDomain(int domainID)
        {
            try
            {

                // The response string from the domain URL becomes the new Token. The two recent
                // lists are reset to empty only after the token is replaced; if the request
                // throws, they keep their values.
                Preferences.Set("Token", await apiService.GetAsync<string>(string.Format(Config.DOMAIN_URL, domainID)));
                Preferences.Set("RecentWorkOrders", string.Empty);
                Preferences.Set("RecentServiceRequests", string.Empty);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To save UserDevice
        /// </summary>
        /// <param name="userDevice"></param>
        /// <returns></returns>
        public async Task SaveUserDevice(UserDeviceVM userDevice)
        {
            try
            {

                var JSONObject = JsonConvert.SerializeObject(userDevice);                

                // Any exception from the post is caught and discarded, so this method completes
                // whether or not the device was saved.
                await apiService.PostAsync<UserDeviceVM>("/api/mobile/Alerts/UserDevice", JSONObject);

            }
            catch (Exception)
            {
            }
        }

        public void SetCachedData()
        {
            // Copies persisted values into static Config fields; a missing key gives 0, an empty
            // string or false.
            Config.DomainID = Preferences.Get("DomainID", 0);
            Config.CurrentEmployeeID = Preferences.Get("EmployeeID", 0);
            Config.CurrentEmployeeName = Preferences.Get("EmployeeName", string.Empty);

            Config.IS_OFFLINE = Preferences.Get("isOffline", false);
            Config.isMapOffline = Preferences.Get("IsMapOffline", false);
            Config.isLayerOffline = Preferences.Get("IsLayerOffline", false);
        }

        public async Task<CompanyDetailVM> GetCompanyDetails()
        {
            try
            {                
                return await apiService.GetAsync<CompanyDetailVM>("/api/mobile/LookUps/CompanyDetails");

            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<UserVM>> GetLoggedInUsers()
        {
            try
            {
                // When no DomainID is stored, 0 is appended to the path.
                int DomainID = Preferences.Get("DomainID", 0);
                return await apiService.GetAsync<List<UserVM>>("/api/mobile/LookUps/LoggedInUsers/" + DomainID);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<UserVM>> RemoveLoggedInUser(int userID)
        {
            try
            {
                // The response to the remove request is taken as the remaining logged-in user
                // list.
                var userCollection = await apiService.GetAsync<List<UserVM>>(string.Format(Config.REMOVE_USER_URL, userID.ToString()));

                var companyDetails = await GetCompanyDetails();

                DomainVM domain = companyDetails.Domains.FirstOrDefault(p => p.DomainID == Preferences.Get("DomainID", 0));

                // isMaxUser is reset before comparing. Example: NoofUsers "5" with 6 users gives
                // true, and with 5 users gives false.
                Preferences.Set("isMaxUser", false);

                if (userCollection.Count > Int32.Parse(domain.NoofUsers))
                {
                    Preferences.Set("isMaxUser", true);
                }

                return userCollection;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task CheckMaxUser()
        {
            // Fetches the user list and the company details in sequence, then finds the domain
            // matching the stored DomainID.
            var res = await GetLoggedInUsers();
            var companyDetails = await GetCompanyDetails();
            DomainVM domain = companyDetails.Domains.FirstOrDefault(p => p.DomainID == Preferences.Get("DomainID", 0));
            // The flag is reset before any comparison, so it ends true only when the count check
            // below passes.
            Preferences.Set("isMaxUser", false);

            string data = JsonConvert.SerializeObject(res);
            // The list is stored even when it is null, in which case the stored JSON is "null".
            Preferences.Set("LoggedInUsers", data);
            
            if (res != null && companyDetails != null && domain != null)
            {                
                // Strictly greater than the limit: a count equal to NoofUsers leaves isMaxUser
                // false.
                if (res.Count > Int32.Parse(domain.NoofUsers))
                {
                    Preferences.Set("isMaxUser", true);                    
                }
            }
        }

        public async Task LogOutUser()
        {
            // Only tells the server; no local Preferences or SecureStorage values are cleared
            // here.
            await apiService.GetAsync<string>("/api/authentication/Logout");
        }

        /// <summary>
        /// Login with ADFS
        /// </summary>
        /// <param name="adfsLoginVM"></param>
        /// <returns></returns>
        public async Task<LoginADFSResponseVM> LogInWithADFS(LoginADFSRequestVM adfsLoginVM)
        {
            try
            {
                if (Config.IS_OFFLINE) // for Testing Purpose only
                {
                    Preferences.Set("IsAuthenticated", true);
                    return new LoginADFSResponseVM { IsAuthentication = true };
                }

                if (QuarevikAMConnectivity.IsConnected())
                {
                    LoginResultVM loginResult = await apiService.GetADFSAuthenticationToken(adfsLoginVM); //LoginResultVM = Login(Code,message) + Token(AccessToken) + CompanyCode + SessionTimeout
                    // Passes the ADFS result into LogIn with an empty password, so the normal
                    // session keys are stored and an empty password goes into SecureStorage.
                    bool isLogin = await LogIn(loginResult.Username, string.Empty, loginResult);                    
                    // Code is returned alongside the flag so that the caller can act on a
                    // non-success result.
                    return new LoginADFSResponseVM  {IsAuthentication = isLogin, Code = loginResult.Code};
                }
                else { throw new QuarevikAMConnectivityException(); }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task SetCompanyADFSInfo()
        {
            try
            {                
                // The flag is cleared in both Preferences and Config first, so if the request
                // throws or returns null, ADFS stays disabled while the other ADFS keys keep their
                // earlier values.
                Preferences.Set("IsADFSEnabled", false);
                Config.IsADFSEnabled = Preferences.Get("IsADFSEnabled", false);
                var adfsInfo = await apiService.GetAsync<CompanyADFSVM>("/api/authentication/company-adfs-info");
                if (adfsInfo != null)
                {
                    // A null ADFSEnabled is stored as false, and null strings are stored as empty
                    // ones.
                    Preferences.Set("IsADFSEnabled", adfsInfo.ADFSEnabled.GetValueOrDefault());
                    Preferences.Set("ADFSAuthority", adfsInfo.ADFSAuthority ?? string.Empty);
                    Preferences.Set("ADFSClientID", adfsInfo.ADFSClientID ?? string.Empty);
                    Preferences.Set("ADFSClientSecret", adfsInfo.ADFSClientSecret ?? string.Empty);

                    Config.IsADFSEnabled = Preferences.Get("IsADFSEnabled", false);
                    Config.ADFSAuthority = Preferences.Get("ADFSAuthority", string.Empty);
                    Config.ADFSClientID = Preferences.Get("ADFSClientID", string.Empty);
                    Config.ADFSClientSecret = Preferences.Get("ADFSClientSecret", string.Empty);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
