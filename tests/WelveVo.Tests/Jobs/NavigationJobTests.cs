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
