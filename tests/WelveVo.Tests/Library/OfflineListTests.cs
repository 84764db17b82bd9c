using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests.Library
{
    /// <summary>
    /// The offline lists: the repositories' paged, filtered and sorted queries on a real SQLite file.
    /// </summary>
    [Collection("App")]
    public class OfflineListTests
    {
        public OfflineListTests()
        {
            // Read only for its side effect on the data folder, before the repositories open their
            // SQLite file.
            _ = TestEnvironment.DataFolder;
            // Domain 1 is set so that WO-99, saved in domain 2, is left out of every result.
            Preferences.Set("DomainID", 1);
        }

        static DataSourceRequest Request(int page, int pageSize, string sortBy, ListSortDirection direction, params EntityFilter[] filters)
        {
            return new DataSourceRequest
            {
                Page = page,
                PageSize = pageSize,
                Sort = new SortDescriptor { Member = sortBy, SortDirection = direction },
                CustomFilters = filters.ToList()
            };
        }

        static EntityFilter StatusFilter(string property, params string[] statuses)
        {
            return new EntityFilter
            {
                Logic = "or",
                CustomFilters = statuses.Select(s => new EntityFilterItem { Property = new[] { property }, Operator = OperatorComparer.Equals, Value = s }).ToList()
            };
        }

        [Fact]
        public async Task WorkOrderListFiltersSearchesSortsAndPages()
        {
            var repository = WorkOrderRepository.Instance;
            await repository.InitTables();
            var statuses = new[] { "New", "Active", "Close", "Active", "Cancel", "Active", "New" };
            // Ids 1–7 carry dates 1 Jan + (id − 1) days, so sorting by date descending is sorting
            // by id descending.
            await repository.SaveReloadedWorkOrderList(statuses.Select((s, i) => new WorkOrderVM
            {
                WOID = i + 1,
                WONumber = "WO-" + (i + 1),
                WOStatus = s,
                DomainID = 1,
                WODate = new DateTime(2026, 1, 1).AddDays(i)
            }).Append(new WorkOrderVM { WOID = 99, WONumber = "WO-99", WOStatus = "Active", DomainID = 2 }));

            // No filter: the defaults hide Close and Cancel, and the request gets no filter back.
            var request = Request(1, 50, "WODate", ListSortDirection.Descending);
            var all = await repository.FetchAsync(request);
            // Close (id 3), Cancel (id 5) and domain 2 are left out, which leaves 7, 6, 4, 2, 1.
            Assert.Equal(5, all.Total);
            Assert.Equal(new[] { 7, 6, 4, 2, 1 }, all.Data.Cast<WorkOrderListVM>().Select(w => w.WOID));
            Assert.Empty(request.CustomFilters);

            // Status filter, sorted by number ascending, second page of two.
            var active = await repository.FetchAsync(Request(2, 2, "WONumber", ListSortDirection.Ascending, StatusFilter("WOStatus", "Active", "Close")));
            // Active or Close gives ids 2, 3, 4 and 6. By number that is WO-2, WO-3, WO-4, WO-6,
            // so page 2 of size 2 is WO-4, WO-6.
            Assert.Equal(4, active.Total);
            Assert.Equal(new[] { "WO-4", "WO-6" }, active.Data.Cast<WorkOrderListVM>().Select(w => w.WONumber));

            // The search text is the second argument of FetchAsync, not a filter in the request.
            var search = await repository.FetchAsync(Request(1, 50, "WONumber", ListSortDirection.Ascending), "WO-6");
            Assert.Equal("WO-6", Assert.Single(search.Data.Cast<WorkOrderListVM>()).WONumber);
        }

        [Fact]
        public async Task ServiceRequestListFiltersByStatusAndPages()
        {
            var repository = ServiceRequestRepository.Instance;
            await repository.InitTables();
            var statuses = new[] { "New", "Close", "New", "Active", "New" };
            await repository.SaveReloadedSRList(statuses.Select((s, i) => new ServiceRequestVM
            {
                SRID = i + 1,
                SRNumber = "SR-" + (i + 1),
                SRStatus = s,
                DomainID = 1,
                SRDate = new DateTime(2026, 2, 1).AddDays(i)
            }));

            var open = await repository.FetchAsync(Request(1, 50, "SRDate", ListSortDirection.Ascending));
            // With no filter, the Close request (id 2) is hidden.
            Assert.Equal(new[] { 1, 3, 4, 5 }, open.Data.Cast<ServiceRequestListVM>().Select(s => s.SRID));

            var newOnes = await repository.FetchAsync(Request(2, 2, "SRDate", ListSortDirection.Descending, StatusFilter("SRStatus", "New")));
            Assert.Equal(3, newOnes.Total);
            // New is ids 1, 3 and 5. Descending that is 5, 3, 1, so page 2 of size 2 holds only 1.
            Assert.Equal(new[] { 1 }, newOnes.Data.Cast<ServiceRequestListVM>().Select(s => s.SRID));
        }
    }
}
