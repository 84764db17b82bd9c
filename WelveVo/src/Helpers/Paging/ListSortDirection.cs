namespace WelveVo.Helpers.Paging
{
    /// <summary>
    /// Sort order; Ascending is 0 and is therefore the default value.
    /// </summary>
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }
}
