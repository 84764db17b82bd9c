using System.Linq;
using System.Threading.Tasks;
using WelveVo.Data;
using WelveVo.Entities;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests.Library
{
    /// <summary>
    /// The offline store's look-ups and queue on a real SQLite file.
    /// </summary>
    [Collection("App")]
    public class OfflineStoreTests
    {
        public OfflineStoreTests()
        {
            _ = TestEnvironment.DataFolder;
            Preferences.Set("DomainID", 1);
        }

        [Fact]
        public async Task TheRoleTreeHoldsEveryChildAndAMissingCaptionIsEmpty()
        {
            var repository = LookupRepository.Instance;
            await repository.InitTables();
            var db = QuarevikDB.Instance.GetConnection();
            await db.CreateTableAsync<DomainDTO>();
            var domain = (await db.Table<DomainDTO>().Where(t => t.DomainName != null).FirstOrDefaultAsync())?.DomainID ?? 1;
            await db.InsertAllAsync(new[] { (1, (int?)null), (2, 1), (3, 1), (4, 2) }.Select(r =>
                new ResourceRoleDTO { ResourceRoleID = r.Item1, ParentRoleID = r.Item2, RoleName = "Role " + r.Item1, ResourceType = "Labor", DomainID = domain }));

            var root = await repository.GetResourceListAsync("Labor");
            Assert.Equal(1, root.id);
            Assert.Equal(new[] { 2, 3 }, root.Items.Select(i => i.id));
            Assert.Equal(new[] { 4 }, root.Items[0].Items.Select(i => i.id));
            Assert.Empty(root.Items[1].Items);

            Assert.Equal(string.Empty, await repository.GetViewCaption("WorkOrder", "NoSuchLabel"));
        }

        [Fact]
        public async Task AWorkOrdersSyncRewritesOnlyTheInspectionLinksToIt()
        {
            var queue = QueueRepository.Instance;
            await queue.InitTables();
            await WorkOrderRepository.Instance.InitTables();
            var tempId = await queue.SaveToQueue(null, "WorkOrder", "Post", "/api/mobile/WorkOrders", ProcessType.ADD, apiData: "{\"WOID\":0}");
            await queue.SaveToQueue(501, "Inspection", "Post", "/api/mobile/inspection/Test", ProcessType.WO_FROM_INS, apiData: "{\"TestId\":501,\"WOIds\":[" + tempId + "]}");
            await queue.SaveToQueue(502, "Inspection", "Post", "/api/mobile/inspection/Test", ProcessType.WO_FROM_INS, apiData: "{\"TestId\":502,\"WOIds\":[1004]}");
            var db = QuarevikDB.Instance.GetConnection();
            var workOrder = await db.Table<QueueDTO>().Where(q => q.TempID == tempId).FirstAsync();

            await queue.UpdateEntity(workOrder, new WorkOrderVM { LastInsertedID = 2001, UpdatedNumber = "WO-2001" });

            var links = (await db.Table<QueueDTO>().Where(q => q.ProcessType == ProcessType.WO_FROM_INS).ToListAsync()).ToDictionary(q => q.EntityID, q => q.APIData);
            Assert.Equal("{\"TestId\":501,\"WOIds\":[2001]}", links[501]);
            Assert.Equal("{\"TestId\":502,\"WOIds\":[1004]}", links[502]);
        }
    }
}
