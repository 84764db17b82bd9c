using WelveVo.Helpers.Filters;

namespace WelveVo.Helpers.Paging
{
    /// <summary>
    /// The sort of a list request. Property and Direction are the names the asset list reads for
    /// the same Member and SortDirection.
    /// </summary>
    public class SortDescriptor
    {
        public string Member { get; set; } = string.Empty;
        public ListSortDirection SortDirection { get; set; }

        public string Property
        {
            get { return Member; }
            set { Member = value; }
        }

        public DataSourceRequestSortDirection Direction
        {
            get { return (DataSourceRequestSortDirection)SortDirection; }
            set { SortDirection = (ListSortDirection)value; }
        }
    }
}
