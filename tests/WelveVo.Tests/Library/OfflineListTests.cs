/*
 * These tests run the app's repositories against a SQLite file in the shared temp folder. Each
 * test seeds rows through a repository's own save or queue method, or by direct inserts, and reads
 * them back through FetchAsync, the look-ups or the queue table. Each test calls InitTables before
 * it uses a repository. The constructor must run first so that the database path and the domain
 * preference are set before any connection is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Data;
using WelveVo.Entities;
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
    /// The offline store on a real SQLite file: the repositories' paged, filtered and sorted
    /// lists, the look-ups and the queue.
    /// </summary>
    [Collection("App")]
    public class OfflineListTests
    {
        public OfflineListTests()
        {
            // Reading the property sets the data folder and database path on first use; the value
            // is discarded because only that side effect matters.
            _ = TestEnvironment.DataFolder;
            // The expectations below rely on this value: WO-99, saved with DomainID 2, is expected
            // never to appear in any result.
            Preferences.Set("DomainID", 1);
        }

        /// <summary>
        /// Builds a paged request with one sort member. CustomFilters is a mutable list that is
        /// empty when no filters are passed.
        /// </summary>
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

        /// <summary>
        /// Builds an OR group of equality items on one property, so StatusFilter("WOStatus",
        /// "Active", "Close") matches either status.
        /// </summary>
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
            // Row i gets WOID i + 1 and the date 1 January plus i days, so a higher WOID always
            // has a later date.
            var statuses = new[] { "New", "Active", "Close", "Active", "Cancel", "Active", "New" };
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
            Assert.Equal(5, all.Total);
            // With Close (3) and Cancel (5) hidden, the rows left are 1, 2, 4, 6 and 7, and
            // descending date gives 7, 6, 4, 2, 1.
            Assert.Equal(new[] { 7, 6, 4, 2, 1 }, all.Data.Cast<WorkOrderListVM>().Select(w => w.WOID));
            // Expects FetchAsync to leave the request with no filters when none was sent.
            Assert.Empty(request.CustomFilters);

            // Status filter, sorted by number ascending, second page of two.
            var active = await repository.FetchAsync(Request(2, 2, "WONumber", ListSortDirection.Ascending, StatusFilter("WOStatus", "Active", "Close")));
            // An explicit Close filter overrides the default hiding. Active rows 2, 4 and 6 plus
            // Close row 3 make 4; ascending by number gives WO-2, WO-3, WO-4, WO-6, and page 2 of
            // size 2 gives WO-4 and WO-6.
            Assert.Equal(4, active.Total);
            Assert.Equal(new[] { "WO-4", "WO-6" }, active.Data.Cast<WorkOrderListVM>().Select(w => w.WONumber));

            // The second argument is search text, and only WO-6 is expected to match it.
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
            // Close row 2 is hidden by default, so ascending date gives 1, 3, 4, 5.
            Assert.Equal(new[] { 1, 3, 4, 5 }, open.Data.Cast<ServiceRequestListVM>().Select(s => s.SRID));

            // New rows 1, 3 and 5 total 3; descending date gives 5, 3, 1, and page 2 of size 2
            // leaves only 1.
            var newOnes = await repository.FetchAsync(Request(2, 2, "SRDate", ListSortDirection.Descending, StatusFilter("SRStatus", "New")));
            Assert.Equal(3, newOnes.Total);
            Assert.Equal(new[] { 1 }, newOnes.Data.Cast<ServiceRequestListVM>().Select(s => s.SRID));
        }

        [Fact]
        public async Task TheRoleTreeHoldsEveryChildAndAMissingCaptionIsEmpty()
        {
            var repository = LookupRepository.Instance;
            await repository.InitTables();
            var db = QuarevikDB.Instance.GetConnection();
            await db.CreateTableAsync<DomainDTO>();
            // Takes the first domain that has a name, falling back to 1 when there is none.
            var domain = (await db.Table<DomainDTO>().Where(t => t.DomainName != null).FirstOrDefaultAsync())?.DomainID ?? 1;
            // Each pair is (id, parent): role 1 is the root, roles 2 and 3 sit under 1, and role 4
            // sits under 2.
            await db.InsertAllAsync(new[] { (1, (int?)null), (2, 1), (3, 1), (4, 2) }.Select(r =>
                new ResourceRoleDTO { ResourceRoleID = r.Item1, ParentRoleID = r.Item2, RoleName = "Role " + r.Item1, ResourceType = "Labor", DomainID = domain }));

            var root = await repository.GetResourceListAsync("Labor");
            Assert.Equal(1, root.id);
            Assert.Equal(new[] { 2, 3 }, root.Items.Select(i => i.id));
            Assert.Equal(new[] { 4 }, root.Items[0].Items.Select(i => i.id));
            Assert.Empty(root.Items[1].Items);

            // An unknown label is expected to give an empty string, not null.
            Assert.Equal(string.Empty, await repository.GetViewCaption("WorkOrder", "NoSuchLabel"));
        }

        [Fact]
        public async Task AWorkOrdersSyncRewritesOnlyTheInspectionLinksToIt()
        {
            var queue = QueueRepository.Instance;
            await queue.InitTables();
            await WorkOrderRepository.Instance.InitTables();
            // The work order is queued without an entity ID, and the returned temp ID is written
            // into inspection 501's WOIds. Inspection 502 refers to an unrelated ID, 1004.
            var tempId = await queue.SaveToQueue(null, "WorkOrder", "Post", "/api/mobile/WorkOrders", ProcessType.ADD, apiData: "{\"WOID\":0}");
            await queue.SaveToQueue(501, "Inspection", "Post", "/api/mobile/inspection/Test", ProcessType.WO_FROM_INS, apiData: "{\"TestId\":501,\"WOIds\":[" + tempId + "]}");
            await queue.SaveToQueue(502, "Inspection", "Post", "/api/mobile/inspection/Test", ProcessType.WO_FROM_INS, apiData: "{\"TestId\":502,\"WOIds\":[1004]}");
            var db = QuarevikDB.Instance.GetConnection();
            var workOrder = await db.Table<QueueDTO>().Where(q => q.TempID == tempId).FirstAsync();

            // Passes the server's new ID, 2001. Only the temp ID in 501's data is expected to
            // become 2001, while 502 stays as it was.
            await queue.UpdateEntity(workOrder, new WorkOrderVM { LastInsertedID = 2001, UpdatedNumber = "WO-2001" });

            var links = (await db.Table<QueueDTO>().Where(q => q.ProcessType == ProcessType.WO_FROM_INS).ToListAsync()).ToDictionary(q => q.EntityID, q => q.APIData);
            Assert.Equal("{\"TestId\":501,\"WOIds\":[2001]}", links[501]);
            Assert.Equal("{\"TestId\":502,\"WOIds\":[1004]}", links[502]);
        }
    }
}
