/*
 * Covers alerts, device registration, incoming pushes, comments with mentions and attachments on a
 * phone that is logged in. Each test checks both the screen text and the server's in-memory store,
 * which the tests also read and change directly. Unread gives the unread alerts of user 1, newest
 * first, and an alert's index in that list is used as its row on screen. The push test changes the
 * store before sending the push, so the reloaded detail must show the new description. The
 * attachment test writes an image file before boot so the path typed into the form points at a
 * real file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.OneSignal;
using WelveVo.Models;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The alert, push, comment and attachment jobs.</summary>
    public class NotificationJobTests : JobTestBase
    {
        public NotificationJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// The alert test uses IndexOf on this list as the alert's row number, so this newest-first
        /// order must match the order on screen.
        /// </summary>
        List<NotificationAlertVM> Unread() =>
            server.Store.Alerts.Where(a => a.UserID == 1 && !a.Read).OrderByDescending(a => a.CreatedDate).ToList();

        [Fact]
        public void AnAlertOpensItsRecordAndReadAllLeavesNoNewOnes()
        {
            using var phone = BootBehindLogIn();
            var unread = Unread();
            // The badge shows the unread count in quotes; for example, 3 unread alerts must show
            // "3".
            Assert.Contains("\"" + unread.Count + "\"", Line(phone.Execute("start MainActivity"), "txtNotificationCount"));
            phone.Execute("menu mnualert");
            Assert.Equal(unread.Count, Rows(phone.Execute("select tabLayout 1"), "alert_recycler"));

            // The first unread alert about a work order is opened, and its description is looked
            // up in the store by its EntityID.
            var alert = unread.First(a => a.EntityType == "WO");
            var detail = phone.Execute("row alert_recycler " + unread.IndexOf(alert));
            Assert.Contains("WODetailFragment", detail.Split('\n')[0]);
            Assert.Contains(server.Store.WorkOrders.Single(w => w.WOID == alert.EntityID).WODescription, Line(detail, "wo_description"));
            // The alert came from the store's own list, so Read turning true shows that opening it
            // was recorded on the server.
            Assert.True(alert.Read);

            // Reading all must empty the alert list on screen and leave no unread alert for user 1
            // in the store.
            Assert.Equal(0, Rows(phone.Execute("menu menu_notification_readall"), "alert_recycler"));
            Assert.Empty(Unread());
        }

        [Fact]
        public void TheStartRegistersTheDeviceAndLogOutTurnsItsPushesOff()
        {
            // The devices are cleared first, so Assert.Single proves that the start registered
            // exactly one device.
            server.Store.UserDevices.Clear();
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            var device = Assert.Single(server.Store.UserDevices);
            // The registered device must carry the push SDK's player id and token, belong to user
            // 1 and be enabled.
            Assert.True(device.PlayerID == OneSignal.PlayerId && device.Token == OneSignal.PushToken && device.UserID == 1 && device.IsEnabled);

            phone.Execute("menu mnulogout");
            // Logging out keeps the device record but marks it disabled.
            Assert.False(Assert.Single(server.Store.UserDevices, d => d.PlayerID == OneSignal.PlayerId).IsEnabled);
        }

        [Fact]
        public void APushForTheOpenRecordReloadsItsDetailAndATapOpensTheAlerts()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // The row for WO-1004 is found by its text. For example, the line "row 3: ... |
            // WO-1004 | ..." gives "3", taken from between "row " and the colon.
            var row = phone.Execute("menu mnuWO").Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("row ") && l.Contains("| WO-1004 |"));
            phone.Execute("row recyclerView_common_list " + row.Split(':')[0].Substring(4));

            // The server changes the work order and alerts the user; the push's data names the record.
            var wo = server.Store.WorkOrders.Single(w => w.WONumber == "WO-1004");
            wo.WODescription = "Parts came in, valve swapped";
            server.Store.Alerts.Add(new NotificationAlertVM { NotificationAlertID = 99, UserID = 1, Text = "WO-1004 was updated", EntityType = "WO", EntityID = wo.WOID, CreatedDate = DateTime.Now });
            // The push text is title, body and data separated by bars. AlertData inside the data
            // is itself a JSON string, hence the double escaping, and it names the work order by
            // id and type.
            var detail = phone.Execute("push WO-1004 was updated|Parts came in|{\"AlertData\":\"{\\\"EntityID\\\":" + wo.WOID + ",\\\"EntityType\\\":\\\"WO\\\"}\"}");
            Assert.Contains("\"Parts came in, valve swapped\"", Line(detail, "wo_description"));

            // Tapping the notification must open the alert fragment, and the list must include the
            // alert added to the store above.
            var alerts = phone.Execute("notification");
            Assert.Contains("NotificationFragment", alerts.Split('\n')[0]);
            Assert.Contains("WO-1004 was updated |", alerts);
        }

        [Fact]
        public void ACommentWithAMentionIsPostedAndAlertsTheMentionedUser()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // The number is the second bar-separated field of row 0; for example, "row 0: x |
            // WO-1001 | ..." gives WO-1001.
            var number = Line(phone.Execute("menu mnuWO"), "row 0:").Split('|')[1].Trim();
            var wo = server.Store.WorkOrders.Single(w => w.WONumber == number);
            phone.Execute("row recyclerView_common_list 0");
            phone.Execute("tap fab");
            Assert.StartsWith("== CommentActivity", phone.Execute("tap fabComment"));

            // Typing @ brings up the employee sheet. The mentioned employee's row index is read
            // from its row label, the same way as in the push test.
            var sheet = phone.Execute("type autoCompleteTextView1 Valve is here @");
            var anna = sheet.Split('\n').Select(l => l.Trim()).Single(l => l.StartsWith("row ") && l.EndsWith(": Anna Smith"));
            Assert.EndsWith("@Anna Smith", Line(phone.Execute("row employee_list " + anna.Split(':')[0].Substring(4)), "autoCompleteTextView1").TrimEnd('"'));
            var thread = phone.Execute("tap btnSend");

            Assert.Contains("jdoe | ", thread);
            Assert.Contains("| Valve is here @Anna Smith", thread);
            // The stored comment body holds the mention as a user token, not the display name
            // shown on screen.
            Assert.Contains("{{u:102}}", wo.WOComments.Last().Body);
            // The mention must raise an alert for user 2 about this work order whose text says
            // they were mentioned.
            Assert.Contains(server.Store.Alerts, a => a.UserID == 2 && a.EntityID == wo.WOID && a.Text.Contains("mentioned"));
        }

        [Fact]
        public void AttachmentsAreAddedOpenedAndDeleted()
        {
            // The image goes under the test data folder's Pictures folder, and its directory is
            // created first so the write cannot fail on a missing folder.
            var photo = Path.Combine(TestEnvironment.DataFolder, "Pictures", "valve.png");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuSR");
            phone.Execute("row recyclerView 0");
            phone.Execute("tap fab_sr_detail_main");
            Assert.Contains("txtAttachmentsEmpty", phone.Execute("tap fab_attachment"));

            phone.Execute("tap btnAddUrl");
            phone.Execute("type edt_url https://lakeside.example/valve-manual.pdf");
            phone.Execute("type edt_website Valve manual");
            // Saving the link makes it row 0, labelled with its name and the kind Link.
            Assert.Contains("Valve manual (Link)", Line(phone.Execute("tap btn_save"), "row 0:"));

            phone.Execute("tap btnAddPhoto");
            phone.Execute("type edtImagePath " + photo);
            phone.Execute("dialog OK");
            phone.Execute("type edtImageName valve-photo.jpeg");
            var list = phone.Execute("tap btnSave");
            Assert.Contains("valve-photo.jpeg (Image)", Line(list, "row 0:"));
            // The photo is added on top, which moves the link to row 1, the row deleted below.
            Assert.Equal(2, Rows(list, "lstAttachments"));

            phone.Execute("row lstAttachments 0");
            Assert.Contains("-- dialog: valve-photo.jpeg", phone.Execute("dialog Open"));
            phone.Execute("dialog OK");

            phone.Execute("row lstAttachments 1");
            phone.Execute("dialog Delete");
            // Confirming the delete must leave one attachment and remove the link from the list
            // text.
            list = phone.Execute("dialog Yes");
            Assert.Equal(1, Rows(list, "lstAttachments"));
            Assert.DoesNotContain("Valve manual", list);
        }
    }
}
