namespace WelveVo.Models.Common
{
    /// <summary>
    /// Outcomes numbered 1 to 6. RESETPASSWORDSUCCESS is 6 here but 1 in ResetPasswordStatusCode.
    /// </summary>
    public enum SecurityQuestionStatusCode
    {
        SECURITYQUESTIONPRESENT = 1,
        PASSWORDEMAILSENT = 2,
        RESETPASSWORDNOTALLOWED = 3,
        USERNAMENOTFOUND = 4,
        INVALIDANSWER = 5,
        RESETPASSWORDSUCCESS = 6
    }
}
