namespace WelveVo.Helpers.Paging
{
    /// <summary>
    /// Values are explicit and not contiguous, so code that casts numbers to this type relies on
    /// these exact numbers.
    /// </summary>
    public enum OperatorComparer
    {
        Contains = 0,
        StartsWith = 1,
        EndsWith = 2,
        Equals = 13,
        GreaterThan = 15,
        GreaterThanOrEqual = 16,
        LessThan = 20,
        LessThanOrEqual = 21,
        NotEqual = 35,
        // The record's bit field shares a bit with the value (asset tree filters).
        BitFieldIncludesAny = 36
    }
}
