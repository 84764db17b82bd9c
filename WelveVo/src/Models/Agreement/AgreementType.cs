namespace WelveVo.Models.Agreement
{
    /// <summary>
    /// Numbering starts at 1, so the default of 0 is neither Blanket nor Contract.
    /// </summary>
    public enum AgreementType
    {
        Blanket = 1,
        Contract = 2
    }
}
