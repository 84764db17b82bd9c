namespace WelveVo.Models.Agreement
{
    /// <summary>
    /// Values start at 1, so a default of 0 matches no named member.
    /// </summary>
    public enum AgreementDetailItemType
    {
        Item = 1,
        Service = 2
    }
}
