namespace WelveVo.Entities
{
    /// <summary>
    /// Outcome states; Success is 0, so an unset Status field reads as Success.
    /// </summary>
    public enum Status
    {
        Success,
        Failure,
        Pending,
    }
}
