/*
 * Exercises the notice list, its advanced search and push messages through the app, each test on
 * one Phone whose first run starts with the first-start sign-in and PIN. Outputs are picked with
 * Screens.After, or with HomeTests.AfterEach for repeated commands. One test then checks the
 * portal's Store under its lock. A second Run on the same Phone starts the app again with its kept
 * data and no sign-in.
 */
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    public class NoticeTests
    {
        static string[] FirstStartThen(params string[] commands) => Phone.FirstStart().Concat(commands).ToArray();

        [Fact]
        public void NoticesByTabAndOneOpened()
        {
            using (var phone = new Phone())
            {
                // The Support tab narrows the list, and item 0 then opens that tab's first entry.
                var screens = phone.Run(FirstStartThen("tap NoticeButton", "tap Support", "item NoticeListView 0"));
                Assert.Contains("tabs: [All (6)] | System Information (3) | Support (3)", screens.After("tap NoticeButton"));
                var support = screens.After("tap Support");
                Assert.Contains("Engine oil recommendation update", support);
                Assert.Contains("New service manual for WL950", support);
                Assert.DoesNotContain("System maintenance on Saturday night", support);
                Assert.Contains("== NotificationDetailPage", screens.Last);
                Assert.Contains("Label: Engine oil recommendation update", screens.Last);
                Assert.Contains("0W-40 engine oil", screens.Last);
                // Opening the notice reaches the portal: the record with Id 6 lists the dealer
                // among its readers.
                lock (phone.Store)
                    Assert.Contains(Phone.Dealer, phone.Store.Notices.Single(n => n.Id == 6).ReadBy);
            }
        }

        [Fact]
        public void AdvancedSearchFiltersByTypeAndDateAndShowsNoData()
        {
            using (var phone = new Phone())
            {
                // Filters by type and confirms, then also by date and confirms, opens result 1 and
                // returns. It then searches "oil" with both filters still set before cancelling.
                var screens = phone.Run(FirstStartThen("tap NoticeButton", "type searchBar",
                    "tap NotificationType", "tap System Notification", "tap Confirm",
                    "tap PublishDate", "tap Last Month", "tap Confirm",
                    "item SearchListView 1", "back",
                    "type SearchBar oil", "tap SearchBar", "tap Cancel"));
                Assert.Contains("== SearchNotificationDetailPage", screens.After("type searchBar"));
                // Two Confirm taps give two outputs. [0] follows the type filter, which drops the
                // Support notice; [1] follows the date filter, which drops the holiday one as
                // well.
                var confirmed = HomeTests.AfterEach(screens, "tap Confirm");
                Assert.Contains("Holiday service hours", confirmed[0]);
                Assert.DoesNotContain("Engine oil", confirmed[0]);
                Assert.Contains("App version 4.0 released", confirmed[1]);
                Assert.DoesNotContain("Holiday service hours", confirmed[1]);
                Assert.Contains("Label: App version 4.0 released", screens.After("item SearchListView 1"));
                Assert.Contains("Label: No more data", screens.After("tap SearchBar"));
                Assert.Contains("== NotificationsPage", screens.Last);
            }
        }

        [Fact]
        public void PushNotificationsOpenTheirPagesAlsoWhenQueuedBehindThePin()
        {
            using (var phone = new Phone())
            {
                // Each push names its page in extras, and the fence alert text travels in EN.
                var fence = "push {\"extras\":{\"OpenPage\":\"FenceList\",\"EN\":\"MGA00101 left fence Suzhou yard\"}}";
                var screens = phone.Run(FirstStartThen(
                    "push {\"extras\":{\"OpenPage\":\"NoticeDetail\",\"NoticeID\":\"3\"}}", "back",
                    fence, "back", "tap Close", "back"));
                Assert.Contains("Label: App version 4.0 released", screens.After("push {\"extras\":{\"OpenPage\":\"NoticeDetail\",\"NoticeID\":\"3\"}}"));
                Assert.Contains("== FenceListPage", screens.After(fence));
                Assert.Contains("Label MessageLabel: MGA00101 left fence Suzhou yard", screens.After(fence));
                // Back is held while the alert is open.
                var backs = HomeTests.AfterEach(screens, "back");
                Assert.Contains("== FenceListPage", backs[1]);
                Assert.Contains("-- popup PopupAlert", backs[1]);
                Assert.Contains("== IndexPage", backs[2]);

                // Opened at a restart, the page waits for the PIN.
                screens = phone.Run(new[] { "push {\"extras\":{\"OpenPage\":\"FaultAlert\",\"SerialNumber\":\"MGA00101\"}}" }.Concat(Phone.EnterPin()).ToArray());
                Assert.Contains("-- popup PINInputPage", screens.After("push {\"extras\":{\"OpenPage\":\"FaultAlert\",\"SerialNumber\":\"MGA00101\"}}"));
                Assert.Contains("== SingleFaultListPage:  MGA00101 Fault List", screens.Last);
            }
        }
    }
}
