/*
 * Covers the work order screens: filtering and search, creating by the full form and by quick
 * pick, editing the header, note and custom fields, and a status run through closing with meter
 * readings, reopening, cost and delete. OpenList logs in and shows the work order list. Open finds
 * a row by its number in the current screen, and FieldBox finds a custom field's text box by its
 * caption. Each test checks both the returned screen text and the server's store.
 */
using System;
using System.Linq;
using WelveVo.Device;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The work-order jobs: browse, create, view and edit, status, cost and delete.</summary>
    public class WorkOrderJobTests : JobTestBase
    {
        public WorkOrderJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>The work-order list behind the log-in.</summary>
        Phone OpenList()
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            return phone;
        }

        /// <summary>Taps the list row of a work-order number and returns the detail.</summary>
        static string Open(Phone phone, string number)
        {
            // Rows are the four-space-indented row lines of the screen as it stands. The bars
            // around the number keep WO-100 from matching WO-1001.
            var rows = phone.Screen().Split('\n').Where(l => l.StartsWith("    row ")).ToList();
            return phone.Execute("row recyclerView_common_list " + rows.FindIndex(l => l.Contains("| " + number + " |")));
        }

        /// <summary>The id of the text box under a custom field's caption.</summary>
        static string FieldBox(string screen, string caption)
        {
            var lines = screen.Split('\n').ToList();
            // The box is on the line after the caption's quoted line, and its id is that line's
            // first word. For example, a caption line followed by "  12 EditText" gives 12.
            return lines[lines.FindIndex(l => l.Contains("\"" + caption + "\"")) + 1].Trim().Split(' ')[0];
        }

        [Fact]
        public void FilteringAndSearchingNarrowTheListAndARowOpens()
        {
            using var phone = OpenList();
            // The sort item opens the filter sheet. Category 1, value 1 must leave exactly domain
            // 1's open orders.
            phone.Execute("menu action_sort");
            phone.Execute("row rvFilterCategories 1");
            phone.Execute("row filterListview 1");
            phone.Execute("tap btnCancel");
            var open = phone.Execute("tap btnFilterApply");
            Assert.Equal(server.Store.WorkOrders.Count(w => w.DomainID == 1 && w.WOStatus == "Open"), Rows(open, "recyclerView_common_list"));
            // Each row shows the status as a letter after the row label, so every row must contain
            // ": O |".
            Assert.All(open.Split('\n').Where(l => l.StartsWith("    row ")), l => Assert.Contains(": O |", l));

            phone.Execute("type search_src_text 1005");
            var found = phone.Execute("enter search_src_text");
            Assert.Equal(1, Rows(found, "recyclerView_common_list"));
            Assert.Contains("\"WO-1005\"", Line(phone.Execute("row recyclerView_common_list 0"), "workOrderCollapsingToolbar"));
        }

        [Fact]
        public void TheFullFormAndAQuickPickCreateWorkOrdersThatOpen()
        {
            using var phone = OpenList();
            phone.Execute("tap fab_add_btn");
            phone.Execute("tap txtWOCreate");
            phone.Execute("select ddlWODivision 1");
            phone.Execute("select ddlWOType 1");
            phone.Execute("select ddlWOMainTask 1");
            phone.Execute("type etWODescription Repair break at Lake Dr");
            var detail = phone.Execute("tap btnSaveWorkOrder");
            // The created order is read as the store's last one, so this relies on new orders
            // being appended.
            var created = server.Store.WorkOrders.Last();
            Assert.Equal("Repair break at Lake Dr", created.WODescription);
            Assert.Equal("Repair main break", created.MainTask);
            Assert.Contains("\"" + created.WONumber + "\"", Line(detail, "workOrderCollapsingToolbar"));

            // Tapping the toolbar goes back to the list, where the add button is available again.
            phone.Execute("tap workOrderToolbar");
            phone.Execute("tap fab_add_btn");
            Assert.Contains("Hydrant flush", Line(phone.Execute("tap txtWOQuickPick"), "row 0:"));
            phone.Execute("row rvWOQuickPick 0");
            detail = phone.Execute("tap btnWOQuickPickCreate");
            var quick = server.Store.WorkOrders.Last();
            // A different id proves the quick pick made a new order rather than reopening the
            // first one.
            Assert.NotEqual(created.WOID, quick.WOID);
            Assert.Equal("Flush hydrant", quick.MainTask);
            Assert.Contains("\"" + quick.WONumber + "\"", Line(detail, "workOrderCollapsingToolbar"));
        }

        [Fact]
        public void TheHeaderNotesAndCustomFieldsAreEdited()
        {
            using var phone = OpenList();
            Open(phone, "WO-1002");
            phone.Execute("tap linearWOEdit");
            phone.Execute("select ddlWOPriority 1");
            Assert.Contains("\"High\"", Line(phone.Execute("tap btnSaveWorkOrder"), "txt_Priority"));

            phone.Execute("tap tv_note_edit");
            phone.Execute("type et_description Bring a 6 in gate valve");
            Assert.Contains("\"Bring a 6 in gate valve\"", Line(phone.Execute("tap btn_Save"), "wo_note"));

            // Page 5 of the detail's pager holds the custom fields.
            phone.Execute("select viewpager 5");
            var udf = phone.Execute("tap linearEdit");
            phone.Execute("type " + FieldBox(udf, "Valve Size") + " 8 in");
            phone.Execute("tap btnUdfSave");

            var wo = server.Store.WorkOrders.Single(w => w.WOID == 1002);
            Assert.Equal("High", wo.WOPriority);
            Assert.Equal("Bring a 6 in gate valve", wo.Comments);
            // The caption Valve Size is stored under the field name ValveSize.
            Assert.Equal("8 in", wo.CustomFields.Single(f => f.FieldName == "ValveSize").FieldData);
        }

        [Fact]
        public void StatusCloseWithPMReadingsReopenCostAndDelete()
        {
            using var phone = OpenList();
            Open(phone, "WO-1001");
            // Status option 4 closes the order. Confirming it leads to the meter readings dialog,
            // and the store already reads Close before any reading is saved.
            phone.Execute("select spnStatus 4");
            Assert.Contains("-- dialog: PM Meter Readings", phone.Execute("dialog OK"));
            Assert.Equal("Close", server.Store.WorkOrders.Single(w => w.WOID == 1001).WOStatus);
            // The second OK lists the order's asset HYD-0001 for a reading, and 134.5 is saved on
            // that single asset.
            Assert.Contains("HYD-0001", Line(phone.Execute("dialog OK"), "row 0:"));
            phone.Execute("type edtMeterReading 134.5");
            phone.Execute("tap btnSaveReading");
            phone.Execute("tap btnSavePMReadings");
            Assert.Equal(134.5, server.Store.WorkOrders.Single(w => w.WOID == 1001).WorkOrderAssets.Single().MeterReading.Reading);
            Assert.Contains("[disabled, selected: Closed]", Line(phone.Screen(), "spnStatus"));
            Assert.Contains("[selected: Open]", Line(phone.Execute("menu wo_Reopen"), "spnStatus"));
            Assert.Equal("Open", server.Store.WorkOrders.Single(w => w.WOID == 1001).WOStatus);

            phone.Execute("tap workOrderToolbar");
            // WO-1004's cost reads 0 until it is calculated, and then reads 154.
            Assert.Contains("\"0\"", Line(Open(phone, "WO-1004"), "wo_cost"));
            Assert.Contains("\"154\"", Line(phone.Execute("menu wo_CalculateCost"), "wo_cost"));

            phone.Execute("menu wo_Delete");
            var list = phone.Execute("dialog OK");
            Assert.DoesNotContain(server.Store.WorkOrders, w => w.WOID == 1004);
            Assert.DoesNotContain("| WO-1004 |", list);
        }
    }
}
