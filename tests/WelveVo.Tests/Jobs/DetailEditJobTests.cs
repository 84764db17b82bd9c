/*
 * Checks that an edit made in one editor of a detail screen still holds after a later save from
 * that same screen, for inspections, condition assessments, service requests, work orders and
 * assets. Open boots behind the log-in, starts MainActivity and replays the given steps, and RowOf
 * and FieldAfter, imported statically from InspectionJobTests, find the row or input to act on
 * from the screen text. Most tests make one edit and then a second save of another kind, and
 * assert that both values reached server.Store. Two tests instead check the detail screen itself:
 * the asset's edited name and a work order's checklist percent.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WelveVo.Models.WorkOrder;
using WelveVo.Tests.Server;
using Xunit;
using static WelveVo.Tests.Jobs.InspectionJobTests;

namespace WelveVo.Tests.Jobs
{
    /// <summary>An editor's result reaches the open detail, so a later save on it keeps the earlier edit.</summary>
    public class DetailEditJobTests : JobTestBase
    {
        public DetailEditJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// The returned phone is not disposed here; each caller owns it and disposes it through
        /// using.
        /// </summary>
        WelveVo.Device.Phone Open(params string[] steps)
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            foreach (var step in steps) phone.Execute(step);
            return phone;
        }

        [Fact]
        public void AnInspectionsAttributeEditStandsAfterAStatusChange()
        {
            using var phone = Open("tap fabHotSpot", "menu nav_inspection");
            // The row is looked up from the current screen by the inspection number instead of a
            // fixed index.
            phone.Execute("row inspection_list " + RowOf(phone.Screen(), "| INS-501 |"));
            phone.Execute("select inspectiondetailpager 1");
            // FieldAfter turns the field's caption into the input id that is typed into, so the
            // value 58 goes into that field.
            phone.Execute("type " + FieldAfter(phone.Execute("tap linearWOUDF"), "Static pressure (psi)") + " 58");
            phone.Execute("tap btnUdfSave");

            // Status entry 2 needs a confirmation, and the store must then hold Close.
            phone.Execute("select inspectionstatus 2");
            phone.Execute("dialog OK");

            var inspection = server.Store.Inspections.Single(i => i.InspectionNumber == "INS-501");
            Assert.Equal("Close", inspection.InspectionStatus);
            // Field 701 must appear exactly once across all attribute zones, and its first data
            // entry must still be 58 after the status change.
            Assert.Equal("58", inspection.AttributeZones.SelectMany(z => z.CustomFields).Single(f => f.FieldID == 701).CustomFieldData[0].FieldValue);
        }

        [Fact]
        public void AnAssessmentsRatingStandsAfterAnAttributeSave()
        {
            using var phone = Open("tap fabHotSpot", "menu nav_condition");
            // The assessment is opened by its number, and page 3 holds the condition lines.
            phone.Execute("row scrollView " + RowOf(phone.Screen(), "| CA-601 |"));
            phone.Execute("select pager 3");
            phone.Execute("tap linear");
            phone.Execute("row lvConditionLines 0");
            // The rating 9 is applied to the first condition line and the assessment is saved
            // before the attribute page is opened.
            phone.Execute("type edtConditionValue 9");
            phone.Execute("tap btnApplyCondition");
            phone.Execute("tap btnSaveAssessment");

            phone.Execute("select pager 2");
            phone.Execute("type " + FieldAfter(phone.Execute("tap linearCAUDF"), "Leaking") + " Yes");
            phone.Execute("tap btnUdfSave");

            var assessment = server.Store.ConditionAssessments.Single(c => c.AssesmentID == 601);
            // The lines are ordered by ConditionID, and the first one must still carry 9 after the
            // attribute save.
            Assert.Equal(9, assessment.CAAssessmentDetails.OrderBy(l => l.ConditionID).First().ConditionValue);
            // The whole assessment must hold exactly one custom field value, and it must be Yes.
            Assert.Equal("Yes", assessment.CustomFields.SelectMany(f => f.CustomFieldData).Single().FieldValue);
        }

        [Fact]
        public void AServiceRequestsDescriptionStandsAfterAStatusChange()
        {
            using var phone = Open("menu mnuSR");
            phone.Execute("row recyclerView " + RowOf(phone.Screen(), "SR-1001 |"));
            phone.Execute("tap txt_servicerequestSRInfo_EditDesc");
            phone.Execute("type et_description Pooled water reached the kerb");
            phone.Execute("tap btn_Save");

            // Status entry 1 with confirmation must leave the request Open, without undoing the
            // description edit.
            phone.Execute("select SRStatus 1");
            phone.Execute("dialog OK");

            var request = server.Store.ServiceRequests.Single(s => s.SRNumber == "SR-1001");
            Assert.Equal("Open", request.SRStatus);
            Assert.Equal("Pooled water reached the kerb", request.SRDescription);
        }

        [Fact]
        public void AWorkOrderWithoutNotesHasItsDescriptionEdited()
        {
            using var phone = Open("menu mnuWO");
            phone.Execute("row recyclerView_common_list " + RowOf(phone.Screen(), "| WO-1002 |"));
            phone.Execute("tap tv_description_edit");
            // Typing nothing clears the description, and the save must then refuse with
            // "Description is required".
            phone.Execute("type et_description ");
            var refused = phone.Execute("tap btn_Save");
            Assert.Contains("Description is required", refused);
            // After the refusal is dismissed, no progress dialog may appear, so the refused save
            // starts no request.
            Assert.DoesNotContain("Please wait...", phone.Execute("dialog OK"));

            phone.Execute("type et_description Valve stuck half open; replace with 8 in gate valve");
            // The saved description must show on the detail line and also reach the stored work
            // order.
            Assert.Contains("\"Valve stuck half open; replace with 8 in gate valve\"", Line(phone.Execute("tap btn_Save"), "wo_description"));
            Assert.Equal("Valve stuck half open; replace with 8 in gate valve", server.Store.WorkOrders.Single(w => w.WONumber == "WO-1002").WODescription);
        }

        [Fact]
        public void AnAssetsEditShowsOnItsDetail()
        {
            // The steps open the asset menu, the first category node and its list, where HYD-0002
            // is then found.
            using var phone = Open("menu mnuAssets", "row recyclerView 0", "row recyclerView 0");
            phone.Execute("row recyclerView_id " + RowOf(phone.Screen(), "HYD-0002 |"));
            phone.Execute("tap linearAssetEdit");
            phone.Execute("type edtAssetName Hydrant Pine Ave North");

            Assert.Contains("\"Hydrant Pine Ave North\"", Line(phone.Execute("tap btnSaveAsset"), "txt_assetname"));
        }

        [Fact]
        public void ACompletedChecklistShowsInTheWorkOrdersPercent()
        {
            // A JSON round trip makes a deep copy of WO-1003, so changing the copy leaves the
            // stored order as it was.
            var order = JsonConvert.DeserializeObject<WorkOrderVM>(JsonConvert.SerializeObject(server.Store.WorkOrders.Single(w => w.WONumber == "WO-1003")));
            // A new id and number with no assets make the copy a separate order.
            order.WOID = 1900; order.WONumber = "WO-1900"; order.WorkOrderAssets = new List<WorkOrderAssetVM>();
            // The two checklist items start with nothing marked passed.
            order.WorkOrderCheckList = new List<WorkOrderCheckListVM> { new WorkOrderCheckListVM { WOCheckListID = 1901, WOID = 1900, CheckListText = "Open valve", SortOrder = 1 },
                new WorkOrderCheckListVM { WOCheckListID = 1902, WOID = 1900, CheckListText = "Close valve", SortOrder = 2 } };
            server.Store.WorkOrders.Add(order);
            using var phone = Open("menu mnuWO");
            phone.Execute("row recyclerView_common_list " + RowOf(phone.Screen(), "| WO-1900 |"));
            phone.Execute("tap fabChecklist");
            // Passing every item and completing all with confirmation should complete the whole
            // checklist.
            phone.Execute("check chkChecklistPassAll");
            phone.Execute("tap btnChecklistCompleteAll");
            phone.Execute("dialog Yes");

            // Going back to the work order detail must show the percent as 100%.
            Assert.Contains("\"100%\"", Line(phone.Execute("back"), "wo_Percentage"));
        }
    }
}
