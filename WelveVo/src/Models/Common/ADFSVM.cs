/// <summary>
/// Description : Authentication using ADFS 
/// </summary>
namespace WelveVo.Models.Common
{/// <summary>
/// CompanyADFSVM
/// </summary>
    public class CompanyADFSVM
    {
        /// <summary>
        /// Nullable, so null is a third state besides true and false, and nothing here gives it a
        /// default.
        /// </summary>
        public bool? ADFSEnabled { get; set; }

        public string ADFSAuthority { get; set; }

        public string ADFSClientID { get; set; }

        public string ADFSClientSecret { get; set; }
    }


    /// <summary>
    /// LoginADFSRequestVM
    /// </summary>
    public class LoginADFSRequestVM
    {
        public string EmailID { get; set; }
        public string AccessToken { get; set; }
        public bool AssignProviderKey { get; set; }
    }

    /// <summary>
    /// LoginADFSResponseVM
    /// </summary>
    public class LoginADFSResponseVM
    {
        /// <summary>
        /// IsAuthentication and Code are returned together; Code is a plain string with no format
        /// enforced here.
        /// </summary>
        public bool IsAuthentication { get; set; }

        public string Code { get; set; }
    }

}
