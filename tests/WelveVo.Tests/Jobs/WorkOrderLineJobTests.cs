/*
 * Covers the lines inside a work order: assets picked from the asset tree and completed, tasks and
 * the checklist, checklist lines taken from tasks, resources, time and miscellaneous costs, and a
 * work order created from a service request. OpenWorkOrder logs in straight into the main activity
 * and opens a list row by position, so the tests depend on the seed's list order; by the asserts,
 * row 1 is WO-1002 and row 3 is WO-1003. FirstButton lets a test press a dialog's first button
 * without knowing its caption.
 */
using System.Linq;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The lines of a work order and a work order made from another record.</summary>
    public class WorkOrderLineJobTests : JobTestBase
    {
        public WorkOrderLineJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>Opens row N of the work order list (newest first: 1001, 1002, 1005, 1003, ...).</summary>
        Device.Phone OpenWorkOrder(int row)
        {
            // The start command is passed to the log-in helper here, so no separate start follows.
            var phone = BootBehindLogIn("start MainActivity");
            phone.Execute("menu mnuWO");
            phone.Execute("row recyclerView_common_list " + row);
            return phone;
        }

        /// <summary>The first button of the open dialog, whatever its caption.</summary>
        static string FirstButton(string screen) => Line(screen, "buttons:").Trim().Substring("buttons:".Length).Split('|')[0].Trim();

        [Fact]
        public void AssetsAreAddedFromTheTreeAndCompleted()
        {
            using var phone = OpenWorkOrder(1);
            phone.Execute("tap linear_add_asset");
            phone.Execute("row recyclerView 0");
            phone.Execute("tap selectedAssetView");
            phone.Execute("row recyclerView_id 0");
            var detail = phone.Execute("tap txtSave");
            // Picking from the tree must leave two assets on the order, one of them HYD-0001.
            Assert.Equal(2, Rows(detail, "recyclerView1"));
            Assert.Contains("HYD-0001", detail);

            phone.Execute("long recyclerView1 0");
            // Completing one of the two assets gives 50%. Completing the rest through the confirm
            // dialog gives 100%, and every asset in the store is then complete.
            Assert.Contains("\"50%\"", Line(phone.Execute("dialog Mark Asset As Complete"), "wo_Percentage"));
            var confirm = phone.Execute("tap linear_complete_asset");
            Assert.Contains("\"100%\"", Line(phone.Execute("dialog " + FirstButton(confirm)), "wo_Percentage"));
            Assert.All(server.Store.WorkOrders.Single(w => w.WOID == 1002).WorkOrderAssets, a => Assert.True(a.IsComplete));
        }

        [Fact]
        public void TasksAndChecklistAreAddedAndCompleted()
        {
            using var phone = OpenWorkOrder(3);
            phone.Execute("tap fabAddTask");
            phone.Execute("tap txtWOTaskAdd");
            phone.Execute("select ddlTaskName 1");
            Assert.Contains("Inspect site", Line(phone.Execute("tap btnSaveTask"), "row 0:"));
            phone.Execute("row rvTasks 0");
            // After the task is completed the screen shows no items, and tab 1 then lists the
            // task.
            Assert.Contains("No items available", phone.Execute("tap btnCompleteTask"));
            Assert.Contains("Inspect site", Line(phone.Execute("select woTaskTabs 1"), "row 0:"));
            phone.Execute("back");

            phone.Execute("tap fabChecklist");
            phone.Execute("tap btnChecklistAdd");
            phone.Execute("type etChecklistText Valve closed");
            Assert.Equal(1, Rows(phone.Execute("tap btnChecklistSave"), "rvWOChecklist"));
            phone.Execute("tap btnChecklistCompleteAll");
            // Confirming complete-all shows a toast, and the order's single checklist line is then
            // marked through CheckListCheck2.
            Assert.Contains("-- toast", phone.Execute("dialog Yes"));
            Assert.True(server.Store.WorkOrders.Single(w => w.WOID == 1003).WorkOrderCheckList.Single().CheckListCheck2);
        }

        [Fact]
        public void TaskChecklistLinesJoinTheChecklist()
        {
            using var phone = OpenWorkOrder(1);
            phone.Execute("tap fabChecklist");
            phone.Execute("tap btnChecklistFromTasks");
            // The search text must find a task checklist line. Adding it makes "Exercise the
            // valve" the order's only checklist line.
            phone.Execute("type etTaskChecklistSearch number of turns");
            phone.Execute("tap btnTaskChecklistSearch");
            phone.Execute("row rvTaskChecklist 0");
            Assert.Contains("Exercise the valve", Line(phone.Execute("tap btnTaskChecklistAdd"), "row 0:"));
            Assert.Equal("Exercise the valve", server.Store.WorkOrders.Single(w => w.WOID == 1002).WorkOrderCheckList.Single().CheckListText);
        }

        [Fact]
        public void ResourcesTimeAndMiscCostsAreAdded()
        {
            using var phone = OpenWorkOrder(0);
            phone.Execute("select viewpager 2");
            phone.Execute("tap addnewpart");
            phone.Execute("select ddlResourceType 2");
            phone.Execute("select ddlResourceRole 1");
            phone.Execute("select ddlResourceName 1");
            phone.Execute("type etResourceUnits 3");
            var detail = phone.Execute("tap btnSaveResource");
            Assert.Contains("    row 0: Vacuum Truck", detail);
            // Three units of the truck total $225, a unit rate of 75.
            Assert.Contains("\"$ 225.00\"", Line(detail, "tcst"));

            phone.Execute("tap fabAddTime");
            phone.Execute("type etTimeHours 2");
            phone.Execute("tap btnSaveTime");
            var resources = phone.Execute("select viewpager 2");
            Assert.Contains("    row 1: John Doe | Regular", resources);
            // Two hours of time add $77 (302 − 225), shown as row 1 with the Regular pay type.
            Assert.Contains("\"$ 302.00\"", Line(resources, "tcst"));

            phone.Execute("select viewpager 4");
            phone.Execute("tap AddLL");
            phone.Execute("type etMiscDescription Traffic cones");
            phone.Execute("type etMiscUnits 4");
            phone.Execute("type etMiscUnitCost 12.5");
            // The miscellaneous total is units times unit cost: 4 × 12.5 = 50.
            Assert.Contains("\"$ 50.00\"", Line(phone.Execute("tap btnSaveMiscCost"), "txtMisTotalCost"));
        }

        [Fact]
        public void WorkOrderMadeFromServiceRequestIsLinkedBack()
        {
            using var phone = BootBehindLogIn("start MainActivity");
            phone.Execute("menu mnuSR");
            phone.Execute("row recyclerView 0");
            var form = phone.Execute("menu actionCreateOrder");
            Assert.Contains("\"Water pooling at 12 Harbor St\"", Line(form, "etWODescription"));
            // The pre-filled number is the text between the first pair of quotes on its line.
            var number = Line(form, "etWONumber").Split('"')[1];

            var detail = phone.Execute("tap btnSaveWorkOrder");
            // Saving returns to the service request detail, which now shows the new order's number
            // and task.
            Assert.StartsWith("== MainActivity [SRListFragment, SRDetailFragment", detail);
            Assert.Contains(number, Line(detail, "txtWONumber"));
            Assert.Contains("\"Repair main break\"", Line(detail, "txtWOTask"));
            // The store links the new order to SRID 1001, the request opened from row 0.
            Assert.Equal(1001, server.Store.WorkOrders.Single(w => w.WONumber == number).SRID);
        }
    }
}
