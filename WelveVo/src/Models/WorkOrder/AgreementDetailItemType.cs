namespace WelveVo.Models.WorkOrder
{
    /// <summary>
    /// Same names and numbers as the Agreement namespace enum, but a separate type, so conversion
    /// needs a cast.
    /// </summary>
    public enum AgreementDetailItemType
    {
        Item = 1,
        Service = 2
    }
}
