/*
 * Each test logs in on a phone, starts the main activity and sends it text commands through
 * Execute, checking the screen text that each command returns. The first test checks that a
 * bottom-navigation switch, opening the alert list and the quick panel's create button all drop
 * the menu items of a detail that was open. The second checks that picking a domain leaves only
 * that domain's dashboard, with no dialog still open. The third checks that going back from a work
 * order's map brings back the same detail header.
 */
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>Moving between the bottom-navigation screens, details and maps on the device.</summary>
    public class NavigationJobTests : JobTestBase
    {
        public NavigationJobTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void ABottomNavigationSwitchTakesTheOpenDetailAndItsItemsAway()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap myWoNew");
            // The delete item is checked while the detail is open, so its absence after the switch
            // shows the item was removed rather than never shown.
            Assert.Contains("wo_Delete", Line(phone.Execute("row recyclerView_common_list 0"), "menu:"));

            var dashboard = Line(phone.Execute("menu mnuDashboard"), "menu:");

            Assert.DoesNotContain("wo_Delete", dashboard);
            Assert.DoesNotContain("action_sort", dashboard);

            // An alert tapped, and the quick panel's "+", leave no earlier detail's items behind either.
            phone.Execute("tap myWoNew");
            phone.Execute("row recyclerView_common_list 0");
            Assert.DoesNotContain("wo_Delete", Line(phone.Execute("menu mnualert"), "menu:"));
            phone.Execute("menu mnuSR");
            Assert.Contains("action_delete", Line(phone.Execute("row recyclerView 0"), "menu:"));
            phone.Execute("tap fabHotSpot");
            Assert.DoesNotContain("action_delete", Line(phone.Execute("tap fabWorkOrder"), "menu:"));
        }

        [Fact]
        public void ACitySwitchShowsTheNewCitysDashboardAlone()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap myWoNew");
            phone.Execute("row recyclerView_common_list 0");
            phone.Execute("menu mnuDashboard");
            phone.Execute("menu menu_city_switch");

            // Row 0 of the domain list is the parks domain. The screen that comes back must start
            // with the dashboard fragment, show that domain's name in the collapsing header and
            // have no dialog section.
            var parks = phone.Execute("row lstDomains 0");

            Assert.StartsWith("== MainActivity [DashboardFragment]", parks);
            Assert.Contains("\"Lakeside Parks\"", Line(parks, "main_collapsing"));
            Assert.DoesNotContain("-- dialog", parks);
        }

        [Fact]
        public void BackFromAWorkOrdersMapShowsItsDetail()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            // The header line is captured before the map opens and compared as exact text after
            // back, so any change to the detail's header fails the test.
            var number = Line(phone.Execute("row recyclerView_common_list 0"), "workOrderCollapsingToolbar");
            phone.Execute("menu wo_MapView");

            Assert.Equal(number, Line(phone.Execute("tap txtBack"), "workOrderCollapsingToolbar"));
        }
    }
}
