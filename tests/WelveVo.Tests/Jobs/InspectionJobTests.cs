/*
 * Drives the inspection and condition assessment screens through a scripted phone, then checks
 * both the screen text it returns and the records in the server store. Each test boots with a
 * stored session, opens the quick sheet and picks a navigation item. It then taps, types and
 * selects controls by view id. RowOf and FieldAfter read the screen as plain text lines to find a
 * list row or a field id to act on. The server fixture is one instance for the whole class, so the
 * test that changes role permissions and adds an assessment undoes those changes in a finally
 * block.
 */
using System;
using System.Linq;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The inspection and condition assessment jobs, from the HotSpot sheet.</summary>
    public class InspectionJobTests : JobTestBase
    {
        public InspectionJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Returns a phone already on the chosen list screen; callers dispose it through using.
        /// Every step depends on the one before, because the menu item is picked from the sheet
        /// that the earlier tap opened.
        /// </summary>
        WelveVo.Device.Phone Open(string navItem)
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            phone.Execute("menu " + navItem);
            return phone;
        }

        /// <summary>The index of the list row that shows the text.</summary>
        internal static int RowOf(string screen, string text) =>
            int.Parse(screen.Split('\n').First(l => l.StartsWith("    row ") && l.Contains(text)).Trim().Split(' ', ':')[1]);

        /// <summary>The number id of the field shown after the label.</summary>
        internal static string FieldAfter(string screen, string label)
        {
            var lines = screen.Split('\n').ToList();
            return lines[lines.FindIndex(l => l.Contains("\"" + label + "\"")) + 1].Trim().Split(' ')[0];
        }

        /// <summary>
        /// Domain 1 is the domain that BootBehindLogIn stores. The list must therefore show exactly
        /// as many rows as the store holds domain 1 inspections, and each of their numbers.
        /// </summary>
        [Fact]
        public void BrowsingInspectionsListsTheDomainsInspections()
        {
            using var phone = Open("nav_inspection");
            var list = phone.Screen();
            var mine = server.Store.Inspections.Where(i => i.DomainID == 1).ToList();
            Assert.Equal(mine.Count, Rows(list, "inspection_list"));
            // The pipes on both sides make the number match a whole cell, so "INS-50" would not be
            // found inside "INS-501".
            Assert.All(mine, i => Assert.Contains("| " + i.InspectionNumber + " |", list));
        }

        [Fact]
        public void CreatingAnInspectionKeepsItAndOpensIt()
        {
            using var phone = Open("nav_inspection");
            var form = phone.Execute("tap fab_add_inspection");
            // The form arrives with a number already filled in. The text between the first pair of
            // quotes on its line is kept so the saved record can be found by it.
            var number = Line(form, "edtInspectionNumber").Split('"')[1];
            // Picking type 1 must redraw the form with that type's custom fields, one of which is
            // the static pressure label.
            Assert.Contains("Static pressure (psi)", phone.Execute("select spnInspectionType 1"));
            phone.Execute("tap txtInspectionLead");
            phone.Execute("row lvEmployees 0");
            phone.Execute("tap btnAddInspectionAsset");
            // The asset picker is walked down two levels by taking the first row at each level.
            // Then the asset row that shows HYD-0001 is chosen by its text.
            phone.Execute("row recyclerView 0");
            phone.Execute("row recyclerView 0");
            phone.Execute("row recyclerView_id " + RowOf(phone.Screen(), "HYD-0001"));
            phone.Execute("tap txtSave");
            var detail = phone.Execute("tap btnSaveInspection");

            var created = Assert.Single(server.Store.Inspections, i => i.InspectionNumber == number);
            // A tuple checks type, asset and lead in one assertion. The ?? 0 turns an unset lead
            // into 0, which then fails against 102.
            Assert.Equal((1, 1, 102), (created.InspectionTypeID, created.AssetID, created.AssignedTo ?? 0));
            Assert.Contains("\"Anna Smith\"", Line(detail, "txtLead"));
            Assert.Contains("\"HYD-0001\"", Line(detail, "txtassetnumber"));
        }

        [Fact]
        public void WorkingAnInspectionClosesReopensEditsAndDeletesIt()
        {
            using var phone = Open("nav_inspection");
            // Rows are found by their text rather than a fixed index, so the test does not depend
            // on list order.
            phone.Execute("row inspection_list " + RowOf(phone.Screen(), "| INS-501 |"));
            // This is a function, not a value, so each call reads the store again. It shows the
            // state after the latest action, and null once the record is deleted.
            var inspection = () => server.Store.Inspections.SingleOrDefault(i => i.InspectionNumber == "INS-501");

            phone.Execute("select inspectionstatus 2");
            // Status choice 2 asks for confirmation. After OK, the status control must show Close
            // and be disabled, and the store must already hold the new status.
            Assert.Contains("[disabled, selected: Close]", Line(phone.Execute("dialog OK"), "inspectionstatus"));
            Assert.Equal("Close", inspection().InspectionStatus);
            Assert.Contains("selected: Open", Line(phone.Execute("menu action_reopeninspection"), "inspectionstatus"));
            Assert.Equal("Open", inspection().InspectionStatus);

            // Page 1 of the detail pager holds the custom field section opened by the next tap.
            phone.Execute("select inspectiondetailpager 1");
            var fields = phone.Execute("tap linearWOUDF");
            // The field id is read off the screen instead of being fixed, then 70 is typed into
            // it.
            phone.Execute("type " + FieldAfter(fields, "Static pressure (psi)") + " 70");
            phone.Execute("tap btnUdfSave");
            // The typed text must reach the first data value of custom field 701, which is
            // searched across every attribute zone of the record.
            Assert.Equal("70", inspection().AttributeZones.SelectMany(z => z.CustomFields).Single(f => f.FieldID == 701).CustomFieldData[0].FieldValue);

            phone.Execute("menu action_deleteinspection");
            phone.Execute("dialog OK");
            Assert.Null(inspection());
        }

        [Fact]
        public void DetailsHideDeleteAndTheFloatingMenuWithoutThePermissions()
        {
            var inspection = server.Store.Roles["Administrator"]["Inspection"];
            var assessmentRole = server.Store.Roles["Administrator"]["ConditionAssesment"];
            var closedInspection = server.Store.Inspections.Single(i => i.InspectionNumber == "INS-502");
            // The JSON round trip builds a new object graph from assessment 602. The added record
            // therefore shares no objects with 602. It is then given its own id, number, domain 1
            // and Open status.
            var assessment = Newtonsoft.Json.JsonConvert.DeserializeObject<WelveVo.Models.ConditionAssessment.ConditionAssessmentVM>(
                Newtonsoft.Json.JsonConvert.SerializeObject(server.Store.ConditionAssessments.Single(c => c.AssesmentID == 602)));
            (assessment.AssesmentID, assessment.AssesmentNumber, assessment.DomainID, assessment.CAStatus) = (699, "CA-699", 1, "Open");
            server.Store.ConditionAssessments.Add(assessment);
            // These permission flags live in the shared store, so they are set to true again in
            // the finally block. The added assessment and the inspection status are also put back
            // there.
            inspection["Delete"] = inspection["Modify"] = assessmentRole["Delete"] = assessmentRole["Modify"] = false;
            try
            {
                // The inner using disposes the inspection phone before the assessment phone is
                // opened.
                using (var phone = Open("nav_inspection"))
                {
                    var closed = phone.Execute("row inspection_list " + RowOf(phone.Screen(), "| INS-502 |"));
                    // INS-502 starts closed, and without Delete its detail menu must not offer the
                    // delete action.
                    Assert.DoesNotContain("action_deleteinspection", Line(closed, "menu:"));
                    // The status is changed in the store, and the row is then opened again from
                    // the list. This checks an open inspection, where the floating menu must still
                    // be absent without Modify. The trailing space stops the id from matching a
                    // longer one.
                    closedInspection.InspectionStatus = "Open";
                    phone.Execute("back");
                    Assert.DoesNotContain("fab_main ", phone.Execute("row inspection_list " + RowOf(phone.Screen(), "| INS-502 |")));
                }
                using var assessments = Open("nav_condition");
                Assert.DoesNotContain("fabMain ", assessments.Execute("row scrollView " + RowOf(assessments.Screen(), "| CA-699 |")));
                assessment.CAStatus = "Close";
                assessments.Execute("back");
                // The "(" ends the search text, so ids that only begin with action_delete do not
                // satisfy the check.
                Assert.DoesNotContain("action_delete(", Line(assessments.Execute("row scrollView " + RowOf(assessments.Screen(), "| CA-699 |")), "menu:"));
            }
            finally
            {
                inspection["Delete"] = inspection["Modify"] = assessmentRole["Delete"] = assessmentRole["Modify"] = true;
                server.Store.ConditionAssessments.Remove(assessment);
                closedInspection.InspectionStatus = "Close";
            }
        }

        [Fact]
        public void BrowsingAssessmentsListsTheDomainsAssessments()
        {
            using var phone = Open("nav_condition");
            var list = phone.Screen();
            var mine = server.Store.ConditionAssessments.Where(c => c.DomainID == 1).ToList();
            // The check matches the inspection list test: domain 1 assessments counted against the
            // list rows, and each number looked for as a whole cell.
            Assert.Equal(mine.Count, Rows(list, "scrollView"));
            Assert.All(mine, c => Assert.Contains("| " + c.AssesmentNumber + " |", list));
        }

        [Fact]
        public void CreatingAnAssessmentKeepsItsConditionLines()
        {
            using var phone = Open("nav_condition");
            var form = phone.Execute("tap fab_add_ca");
            var number = Line(form, "etAssesmentNumber").Split('"')[1];
            // A new assessment form starts with two condition lines, and the saved record must
            // still hold both.
            Assert.Equal(2, Rows(form, "caDetailsList"));
            phone.Execute("tap etAssetName");
            phone.Execute("row recyclerView 0");
            phone.Execute("row recyclerView 0");
            phone.Execute("row recyclerView_id " + RowOf(phone.Screen(), "HYD-0002"));
            phone.Execute("tap txtSave");
            phone.Execute("tap ddlCAAssignedTo");
            phone.Execute("row lvEmployees " + RowOf(phone.Screen(), "John Doe"));
            var detail = phone.Execute("tap btnSaveConditionAssessment");

            var created = Assert.Single(server.Store.ConditionAssessments, c => c.AssesmentNumber == number);
            // The saved record must hold asset 2, assignee 101 and the two condition lines; ?? 0
            // makes an unset assignee fail.
            Assert.Equal((2, 101, 2), (created.AssetID, created.AssignedTo ?? 0, created.CAAssessmentDetails.Count));
            Assert.Contains("\"HYD-0002\"", Line(detail, "txtAssetNumber"));
        }

        [Fact]
        public void RatingAnAssessmentSavesTheWeightedLines()
        {
            using var phone = Open("nav_condition");
            phone.Execute("row scrollView " + RowOf(phone.Screen(), "| CA-601 |"));
            // Page 3 of the detail pager holds the condition lines that the next tap opens.
            phone.Execute("select pager 3");
            phone.Execute("tap linear");
            phone.Execute("row lvConditionLines 0");
            phone.Execute("type edtConditionValue 8");
            phone.Execute("tap btnApplyCondition");
            phone.Execute("row lvConditionLines 1");
            phone.Execute("type edtConditionValue 6");
            phone.Execute("tap btnApplyCondition");
            var detail = phone.Execute("tap btnSaveAssessment");

            // The values 8 and 6 give 6.8 rather than their plain mean of 7, so the shown average
            // must come from weighted lines, not equal shares.
            Assert.Contains("6.8", Line(detail, "txt_avgAci"));
            var lines = server.Store.ConditionAssessments.Single(c => c.AssesmentID == 601).CAAssessmentDetails;
            // The lines are sorted by ConditionID so that 8 and 6 line up with the order in which
            // the list rows were rated.
            Assert.Equal(new double?[] { 8, 6 }, lines.OrderBy(l => l.ConditionID).Select(l => l.ConditionValue));
            // Rounding to two places keeps floating-point error in the sum of weighted values from
            // breaking the exact comparison.
            Assert.Equal(6.8, Math.Round(lines.Sum(l => l.WeightedACI ?? 0), 2));

            // The record is confirmed present first, so its absence afterwards can only come from
            // the menu delete.
            Assert.True(server.Store.ConditionAssessments.Any(c => c.AssesmentID == 601));
            phone.Execute("menu action_delete");
            phone.Execute("dialog OK");
            Assert.DoesNotContain(server.Store.ConditionAssessments, c => c.AssesmentID == 601);
        }
    }
}
