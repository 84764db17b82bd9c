/*
 * Describes a paged, sorted and filtered list request. The constructor defaults to page 1 with 50
 * items per page, empty custom and tree filter lists, and a new SortDescriptor, so a request built
 * without arguments has no null members.
 */
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class DataSourceRequest
    {
        public DataSourceRequest()
        {
            Page = 1;
            PageSize = 50;
            CustomFilters = new List<EntityFilter>();
            TreeFilters = new List<TreeVM>();
            Sort = new SortDescriptor();
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
        public SortDescriptor Sort { get; set; }
        public IList<EntityFilter> CustomFilters { get; set; }
        public IList<TreeVM> TreeFilters { get; set; }
    }
}
