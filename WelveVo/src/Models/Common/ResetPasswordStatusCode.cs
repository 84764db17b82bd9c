namespace WelveVo.Models.Common
{
    /// <summary>
    /// Reset outcomes numbered 1 to 4; the default of 0 is unnamed.
    /// </summary>
    public enum ResetPasswordStatusCode
    {
        RESETPASSWORDSUCCESS = 1,
        STRONGPASSWORDERROR = 2,
        PASSWORDLENGTHERROR = 3,
        USERNOTFOUND = 4
    }
}
