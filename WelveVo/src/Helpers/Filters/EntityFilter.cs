using System.Collections.Generic;
using WelveVo.Helpers.Paging;

namespace WelveVo.Helpers.Filters
{
    /// <summary>
    /// One group of filter items on a list request; Logic ("and" or "or") joins the items of the
    /// group, and the groups of a request are joined with "and".
    /// </summary>
    public class EntityFilter
    {
        public EntityFilter()
        {
            Logic = "and";
            CustomFilters = new List<EntityFilterItem>();
        }

        public string Logic { get; set; }
        public IList<EntityFilterItem> CustomFilters { get; set; }
        public bool IsSearchFilter { get; set; }
        public bool IsFlushingFilter { get; set; }
    }

    public enum DataSourceRequestSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Preference keys of the recently viewed lists.
    /// </summary>
    public enum PreferenceConstants
    {
        RecentWorkOrders,
        RecentServiceRequests
    }
}
