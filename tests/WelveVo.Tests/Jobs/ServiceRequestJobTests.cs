/*
 * Covers the service request screens on a logged-in phone: listing and filtering, creating a
 * request and a linked follow-up, editing, status changes, customers and resources. Rows are found
 * in the returned screen text rather than by fixed position: RowOf reads a request's row number
 * from its row label, and RowLine reads the indented row lines under a list's id line. OpenDetail
 * combines a fresh start of the main activity, the list and RowOf to reach any request's detail.
 * Each test then uses Stored to check that the change reached the server's store as well as the
 * screen. RowOf throws from int.Parse when no row carries the number.
 */
using System.Linq;
using System.Text.RegularExpressions;
using WelveVo.Device;
using WelveVo.Models.ServiceRequest;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The service request jobs, from the bottom navigation's list, as jdoe in Lakeside Water.</summary>
    public class ServiceRequestJobTests : JobTestBase
    {
        public ServiceRequestJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Single throws when the number is missing or appears twice, so a request that was deleted
        /// or doubled fails this lookup.
        /// </summary>
        ServiceRequestVM Stored(string number) => server.Store.ServiceRequests.Single(s => s.SRNumber == number);

        /// <summary>The list row of a request, by its number.</summary>
        static int RowOf(string screen, string number) =>
            int.Parse(Regex.Match(screen, @"row (\d+): " + Regex.Escape(number) + " ").Groups[1].Value);

        /// <summary>Row n of the list with this id.</summary>
        static string RowLine(string screen, string listId, int n)
        {
            // Rows are taken from the lines after the line that starts with the list id and a
            // space, for as long as they start with four spaces and "row ". The space keeps an id
            // from matching a longer id with the same start, such as recyclerView and
            // recyclerView_common_list.
            var lines = screen.Split('\n').SkipWhile(l => !l.TrimStart().StartsWith(listId + " ")).Skip(1).TakeWhile(l => l.StartsWith("    row ")).ToList();
            // A missing row throws with the whole screen in the message, which shows what was
            // listed instead.
            return n < lines.Count ? lines[n] : throw new Xunit.Sdk.XunitException(listId + " has no row " + n + ":\n" + screen);
        }

        /// <summary>The service request list, then the detail of the request with this number.</summary>
        string OpenDetail(Phone phone, string number)
        {
            phone.Execute("start MainActivity");
            // RowOf searches the list screen that the menu command returns, so the index matches
            // the list at the moment of the tap.
            return phone.Execute("row recyclerView " + RowOf(phone.Execute("menu mnuSR"), number));
        }

        [Fact]
        public void TheListFiltersBySearchAndStatusAndOpensADetail()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // The list is expected to show exactly domain 1's requests.
            var domain = server.Store.ServiceRequests.Where(s => s.DomainID == 1).ToList();
            Assert.Equal(domain.Count, Rows(phone.Execute("menu mnuSR"), "recyclerView"));

            phone.Execute("menu action_filter");
            phone.Execute("row rvFilterCategories 1");
            phone.Execute("row filterListview 0");
            // Cancel closes the value picker without losing the chosen value, because applying
            // then leaves only requests with status New.
            phone.Execute("tap btnCancel");
            var filtered = phone.Execute("tap btnFilterApply");
            Assert.Equal(domain.Count(s => s.SRStatus == "New"), Rows(filtered, "recyclerView"));

            // Searching "1002" must narrow the list to one row, which opens the detail of SR-1002.
            phone.Execute("type search_src_text 1002");
            var found = phone.Execute("enter search_src_text");
            Assert.Equal(1, Rows(found, "recyclerView"));
            var detail = phone.Execute("row recyclerView 0");
            Assert.Contains(Stored("SR-1002").SRDescription, Line(detail, "txt_servicerequestSRInfo_SRDescription"));
        }

        [Fact]
        public void CreatingARequestAndAChainedFollowUpKeepsThemLinked()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuSR");
            phone.Execute("tap fab_add_sr");
            phone.Execute("select spnSRType 1");
            phone.Execute("type edtSRAddress1 300 Park Rd");
            phone.Execute("type edtSRDescription Hydrant leaking at the park");
            var detail = phone.Execute("tap btnSaveSR");

            var created = server.Store.ServiceRequests.Single(s => s.SRDescription == "Hydrant leaking at the park");
            // The new request takes the session's domain 1, and option 1 of the type spinner is
            // Water Leak.
            Assert.Equal(1, created.DomainID);
            Assert.Equal("Water Leak", created.SRType);
            Assert.Contains("300 Park Rd", Line(detail, "txt_servicerequestSRInfo_Address"));

            // Tab 4 holds the linked requests, and the follow-up is created from there with type
            // option 2.
            phone.Execute("select sr_tabs 4");
            phone.Execute("tap linear_linkSR");
            phone.Execute("select spnSRType 2");
            phone.Execute("type edtSRDescription Pressure check after the repair");
            var chain = phone.Execute("tap btnSaveSR");

            var followUp = server.Store.ServiceRequests.Single(s => s.SRDescription == "Pressure check after the repair");
            // ParentSRID ties the follow-up to the first request. The chain list shows both, with
            // the follow-up in row 1.
            Assert.Equal(created.SRID, followUp.ParentSRID);
            Assert.Equal(2, Rows(chain, "recyclerview"));
            Assert.Contains(followUp.SRNumber, RowLine(chain, "recyclerview", 1));
        }

        [Fact]
        public void EditingARequestSavesItsHeaderAddressAndCustomFields()
        {
            using var phone = BootBehindLogIn();
            OpenDetail(phone, "SR-1001");
            phone.Execute("tap linearlayout_servicerequestSRInfo_UpdateSR");
            phone.Execute("type edtSRDescription Water pooling at the curb");
            Assert.Contains("Water pooling at the curb", Line(phone.Execute("tap btnSaveSR"), "txt_servicerequestSRInfo_SRDescription"));

            phone.Execute("tap txt_servicerequestSRInfo_EditAddress");
            phone.Execute("type edtAddressLine1 48 Pine Ave");
            Assert.Contains("48 Pine Ave", Line(phone.Execute("tap btnSaveAddress"), "txt_servicerequestSRInfo_Address"));

            // The detail's other tabs keep the request as loaded: it is opened again before the custom fields.
            OpenDetail(phone, "SR-1001");
            phone.Execute("select sr_tabs 5");
            var editor = phone.Execute("tap linearEdit");
            // The custom field's box id is the number at the start of an indented line ending in
            // EditText. For example, "\n    7 EditText" gives 7, and the next command types into
            // 7.
            var field = Regex.Match(editor, @"\n\s+(\d+) EditText").Groups[1].Value;
            phone.Execute("type " + field + " Large");
            phone.Execute("tap btnUdfSave");

            var stored = Stored("SR-1001");
            // The description, the address and the custom field were saved in three separate
            // steps, and all three must be in the store.
            Assert.Equal("Water pooling at the curb", stored.SRDescription);
            Assert.Equal("48 Pine Ave", stored.IncidentAddress.Address1);
            // The request has one custom field holding one value, which now stores "Large".
            Assert.Equal("Large", stored.CustomFields.Single().CustomFieldData.Single().FieldValue);
        }

        [Fact]
        public void AStatusChangeReopenAndDeleteReachTheServer()
        {
            using var phone = BootBehindLogIn();
            // SR-1004 starts closed with its status spinner disabled. Reopening re-enables the
            // spinner on Open and stores Open.
            Assert.Contains("[disabled, selected: Closed]", Line(OpenDetail(phone, "SR-1004"), "SRStatus"));
            Assert.Contains("[selected: Open]", Line(phone.Execute("menu actionReopenSR"), "SRStatus"));
            Assert.Equal("Open", Stored("SR-1004").SRStatus);

            // Option 2 is shown as On Hold but stored as Hold once the dialog is confirmed.
            Assert.Contains("[selected: On Hold]", Line(phone.Execute("select SRStatus 2"), "SRStatus"));
            phone.Execute("dialog OK");
            Assert.Equal("Hold", Stored("SR-1004").SRStatus);

            OpenDetail(phone, "SR-1005");
            phone.Execute("menu action_delete");
            // Confirming the delete returns to the list, which must not show SR-1005, and the
            // store must no longer hold it.
            var list = phone.Execute("dialog OK");
            Assert.DoesNotContain(server.Store.ServiceRequests, s => s.SRNumber == "SR-1005");
            Assert.DoesNotContain("SR-1005", list);
        }

        [Fact]
        public void CustomersAreAddedAttachedAndEdited()
        {
            using var phone = BootBehindLogIn();
            OpenDetail(phone, "SR-1002");
            phone.Execute("select sr_tabs 2");
            phone.Execute("tap linear_add_cust");
            phone.Execute("type edtCustomerFirstName Paul");
            phone.Execute("type edtCustomerLastName Grant");
            phone.Execute("type edtCustomerAddress1 52 Pine Ave");
            Assert.Contains("Paul Grant", phone.Execute("tap btnSaveCustomer"));
            // A positive CustomerID shows the new customer was saved as a customer record as well
            // as linked to the request.
            Assert.Contains(Stored("SR-1002").SRCustomer, c => c.Customer == "Paul Grant" && c.CustomerID > 0);

            phone.Execute("tap img_cust_menu");
            phone.Execute("dialog Edit");
            phone.Execute("type edtCustomerPhone 555-0199");
            Assert.Contains("555-0199", RowLine(phone.Execute("tap btnSaveCustomer"), "recycler_cust", 0));
            // The edited phone is checked on the request's customer link with the lowest
            // SRCustomerID.
            Assert.Equal("555-0199", Stored("SR-1002").SRCustomer.OrderBy(c => c.SRCustomerID).First().Address.Phone1);

            // The customer saved above is searched by last name from another request and must be
            // the only match. Tapping it attaches it with a toast.
            OpenDetail(phone, "SR-1003");
            phone.Execute("select sr_tabs 2");
            phone.Execute("tap linear_existing_cust");
            phone.Execute("type search_src_text Grant");
            Assert.Equal(1, Rows(phone.Execute("enter search_src_text"), "lvExistingCustomers"));
            var attached = phone.Execute("row lvExistingCustomers 0");
            Assert.Contains("Paul Grant", RowLine(attached, "recycler_cust", 0));
            Assert.Contains("toast: Customer attached successfully", attached);
            Assert.Contains(Stored("SR-1003").SRCustomer, c => c.Customer == "Paul Grant");
        }

        [Fact]
        public void AResourceIsAddedAndEditedWithItsTotal()
        {
            using var phone = BootBehindLogIn();
            OpenDetail(phone, "SR-1002");
            phone.Execute("select sr_tabs 3");
            phone.Execute("tap linear_addresc");
            phone.Execute("select ddlResourceName 1");
            phone.Execute("select ddlResourcePayType 1");
            phone.Execute("type etResourceUnits 3");
            phone.Execute("type etResourceUnitCost 40");
            // The total is units times unit cost: 3 × 40 = 120.
            Assert.Contains("$ 120.00", Line(phone.Execute("tap btnSaveResource"), "txtTotalCost"));

            phone.Execute("row rcl 0");
            phone.Execute("type etResourceUnits 4");
            // Editing row 0 to 4 units gives 4 × 40 = 160. Single shows the edit changed the line
            // rather than adding a second one.
            Assert.Contains("$ 160.00", Line(phone.Execute("tap btnSaveResource"), "txtTotalCost"));
            var line = Stored("SR-1002").SRResource.Single();
            Assert.Equal(4, line.Units);
            Assert.Equal(160, Stored("SR-1002").SRResourceTotalCost);
        }
    }
}
