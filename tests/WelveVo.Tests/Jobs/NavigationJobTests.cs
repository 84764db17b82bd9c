using System.Linq;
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

            var parks = phone.Execute("row lstDomains 0");

            Assert.StartsWith("== MainActivity [DashboardFragment]", parks);
            Assert.Contains("\"Lakeside Parks\"", Line(parks, "main_collapsing"));
            Assert.DoesNotContain("-- dialog", parks);
        }

        [Fact]
        public void ASecondWorkOrdersMapAddsAnAssetToThatOrder()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            var list = phone.Execute("menu mnuWO");
            phone.Execute("row recyclerView_common_list " + InspectionJobTests.RowOf(list, "| WO-1001 |"));
            phone.Execute("menu wo_MapView");
            phone.Execute("menu mnuSR");
            phone.Execute("row recyclerView_common_list " + InspectionJobTests.RowOf(phone.Execute("menu mnuWO"), "| WO-1002 |"));
            phone.Execute("menu wo_MapView");
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llSelection");
            phone.Execute("tap llPoint");
            phone.Execute("maptap gisMapView -93.3452 44.9441");
            phone.Execute("tap btnGisAssets");
            phone.Execute("tap gisAssetAddToWO");
            phone.Execute("dialog Yes");

            Assert.Contains(server.Store.WorkOrders.Single(w => w.WONumber == "WO-1002").WorkOrderAssets, a => a.AssetNumber == "HYD-0001");
        }

        [Fact]
        public void BackFromAWorkOrdersMapShowsItsDetail()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            var number = Line(phone.Execute("row recyclerView_common_list 0"), "workOrderCollapsingToolbar");
            phone.Execute("menu wo_MapView");

            Assert.Equal(number, Line(phone.Execute("tap txtBack"), "workOrderCollapsingToolbar"));
        }
    }
}
