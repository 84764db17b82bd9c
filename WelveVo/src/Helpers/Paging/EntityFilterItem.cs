namespace WelveVo.Helpers.Paging
{
    /// <summary>
    /// One condition of a filter: any of the named properties compared with Value by Operator.
    /// FilterType and FilterName tell the filter screens which choice the item came from.
    /// </summary>
    public class EntityFilterItem
    {
        public string[] Property { get; set; }
        public OperatorComparer Operator { get; set; }
        public string Value { get; set; }
        public string FilterType { get; set; }
        public string FilterName { get; set; }
    }
}
