/*
 * Drives the app's Home screen end to end. Each test makes a Phone, and its first run starts with
 * the first-start sign-in and PIN; the test then checks the text the host printed after chosen
 * commands. Screens.After picks the last output of one command and AfterEach picks every output of
 * a repeated one, so command strings also serve as lookup keys and must match exactly. Some tests
 * change the portal's Store under its lock between runs. The next run, started with only the PIN,
 * meets that change, because the phone keeps its data directory until it is disposed.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using PortalServer;
using Xunit;

namespace QuadaFen.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// The three count badges as Home prints them, each number label followed by its status
        /// label. The same text must appear after the PIN and again after a pull, so a reload that
        /// lost or reordered a count fails either check.
        /// </summary>
        const string Counts = "Label: 9\nLabel: Approved\nLabel: 1\nLabel: Pending\nLabel: 1\nLabel: Rejected";
        /// <summary>
        /// The top bar's wording for the newest notice, matched as a whole: a prefix, a colon and
        /// the subject that NoticeTests finds in the Support tab.
        /// </summary>
        const string NewestNotice = "Product Support: Engine oil recommendation update";

        /// <summary>
        /// Joins the first start (consent, portal sign-in, new PIN) with the test's own commands,
        /// so one host process covers both. With Pin "1357" the PIN ends on "tap 7". That is why
        /// After("tap 7") is Home as first shown, as long as no later command is also "tap 7".
        /// </summary>
        static string[] FirstStartThen(params string[] commands) => Phone.FirstStart().Concat(commands).ToArray();

        /// <summary>
        /// For runs after a first start: the phone kept its data, so the app opens on the PIN
        /// prompt and the four digit taps lead to Home before the given commands.
        /// </summary>
        static string[] PinThen(params string[] commands) => Phone.EnterPin().Concat(commands).ToArray();

        [Fact]
        public void HomeShowsCountsAndTwoFoldableCardsAndPullReloads()
        {
            using (var phone = new Phone())
            {
                // Taps the first card, opens the notices and the first one listed, backs out twice
                // to Home, then pulls to reload. Opening that notice in between is what the
                // top-bar checks below rely on.
                var screens = phone.Run(FirstStartThen("tap MGA00101", "tap NoticeButton", "item NoticeListView 0", "back", "back", "pull"));
                // In this run only the PIN's last digit is "tap 7", so this is Home right after
                // sign-in, before any other tap.
                var home = screens.After("tap 7");
                Assert.Contains("Wang Lei\nLabel: East China Machinery Co., Ltd.\nLabel: EC_DEALER01", home);
                Assert.Contains(Counts, home);
                Assert.Contains("MGA00101", home);
                Assert.Contains("MGA00102", home);
                Assert.DoesNotContain("MGB00201", home);
                Assert.DoesNotContain("Grader 1", screens.After("tap MGA00101"));
                Assert.Contains("Grader 2", screens.After("tap MGA00101"));
                // The newest notice, read meanwhile, leaves the top bar only when Home reloads.
                Assert.Contains(NewestNotice, screens.After("back"));
                // Two backs ran, and After gives the second, the return to Home. The pull is the
                // only step between that screen and this one, so the notice leaves because of the
                // reload.
                Assert.DoesNotContain(NewestNotice, screens.After("pull"));
                Assert.Contains(Counts, screens.After("pull"));
            }
        }

        [Fact]
        public void HomeShortcutsAndCardButtonsOpenTheirPages()
        {
            using (var phone = new Phone())
            {
                // Between pages the commands return to Home with back, two of them for the service
                // manual, and wait 500 ms before the next tap. The lower-case names are the first
                // card's buttons, as the MGA00101 in their checked addresses shows.
                var screens = phone.Run(FirstStartThen(
                    "tap NoticeButton", "back", "wait 500",
                    "tap EqptBindButton", "back", "wait 500",
                    "tap EBookButton", "back", "wait 500",
                    "tap ServiceManualButton", "back", "back", "wait 500",
                    "tap Approved", "back", "wait 500",
                    "tap Pending", "back", "wait 500",
                    "tap Grader 2", "back", "wait 500",
                    "tap equipment_trajectory", "back", "wait 500",
                    "tap fault_single", "back", "wait 500",
                    "tap equipment_ebook", "back", "wait 500",
                    "tap equipment_servicemanual"));
                Assert.Contains("== NotificationsPage", screens.After("tap NoticeButton"));
                Assert.Contains("== CreateBindRequestPage", screens.After("tap EqptBindButton"));
                Assert.Contains("== EBookPage", screens.After("tap EBookButton"));
                // Opened from the Home shortcut, the manual page gets empty machine and serial
                // parameters, whereas the card's own manual button below passes MG120-MGA and
                // MGA00101.
                Assert.Contains("ServiceManual?SelectMachine=&SelectSerialnumber=&", screens.After("tap ServiceManualButton"));
                Assert.Contains("== EquipmentListPage", screens.After("tap Approved"));
                Assert.Contains("[All (5)] | Awaiting (1)", screens.After("tap Pending"));
                Assert.Contains("== RealTimeDataPage", screens.After("tap Grader 2"));
                Assert.Contains("#Trajectory?SN=MGA00101&", screens.After("tap equipment_trajectory"));
                Assert.Contains("== SingleFaultListPage:  MGA00101 Fault List", screens.After("tap fault_single"));
                Assert.Contains("ebook/list?machineModel=MG120&serialNumber=MGA00101&", screens.After("tap equipment_ebook"));
                Assert.Contains("ServiceManual?SelectMachine=MG120-MGA&SelectSerialnumber=MGA00101&", screens.After("tap equipment_servicemanual"));
                // Checks the output of the whole run, every page together: no line after the first
                // may start with "! ".
                Assert.DoesNotContain("\n! ", screens.All);
            }
        }

        [Fact]
        public void EShopOpensTheShopAndBackLeavesIt()
        {
            using (var phone = new Phone())
            {
                // The shop opens in a web view with its own back and forward buttons. Right after
                // opening, forward shows its invalid image, and back on that toolbar returns to
                // IndexPage.
                var screens = phone.Run(FirstStartThen("tap EShopButton", "tap BackImageButton"));
                Assert.Contains("WebView EShopWebView: https://eshop.example/wscshop/showcase/homepage?kdt_id=", screens.After("tap EShopButton"));
                Assert.Contains("ImageButton ForwardImageButton: global_forward_invalid", screens.After("tap EShopButton"));
                Assert.Contains("== IndexPage", screens.After("tap BackImageButton"));
            }
        }

        [Fact]
        public void TopBarRemindsOfPushPermissionThenOfTheNewestNotice()
        {
            using (var phone = new Phone())
            {
                // Run copies Settings into the host's environment on this and every later run of
                // this Phone, since nothing clears it. With this value the top bar first shows the
                // push-permission reminder.
                phone.Settings["QUADAFEN_NOTIFICATIONS"] = "0";
                // The first dismiss closes the reminder and brings up the newest notice, and the
                // second dismisses that notice.
                var screens = phone.Run(FirstStartThen("tap global_dismiss", "tap global_dismiss"));
                Assert.Contains("For notification delivery, make sure that:", screens.After("tap 7"));
                // AfterEach prefixes a newline so the first "> " line splits too. It then keeps
                // each part that starts with the command and a newline, minus that line, so the
                // two dismisses yield two texts in order.
                var notice = AfterEach(screens, "tap global_dismiss");
                Assert.Contains(NewestNotice, notice[0]);
                Assert.DoesNotContain(NewestNotice, notice[1]);
                // Both stay dismissed after a restart, the notice though still unread.
                Assert.DoesNotContain("global_dismiss", phone.Run(Phone.EnterPin().ToArray()).Last);

                // A newer notice shows, and a tap opens it.
                lock (phone.Store)
                    phone.Store.Notices.Add(new Notice { Id = 7, NoticeType = "01", Subject = "Fleet report ready", Created = Store.Now(), ValidTo = Store.Now().AddDays(9), Summary = "-", Content = "<p>-</p>" });
                // The Store changed between runs, so this run meets the added notice. Tapping its
                // whole top-bar text opens its detail page.
                screens = phone.Run(PinThen("tap System Notification: Fleet report ready"));
                Assert.Contains("== NotificationDetailPage", screens.Last);
                Assert.Contains("Label: Fleet report ready", screens.Last);
            }
        }

        [Fact]
        public void OfflineShowsNoNetworkAndRetryOnlineReloads()
        {
            using (var phone = new Phone())
            {
                // Sent as-is, never formatted: the command names the retry element by its full
                // printed text, braces included.
                var retry = "tap {0}! Please try again in a few minutes";
                // Offline pull, a retry still offline, network back and a second retry, then a web
                // page that is open when the network goes off again.
                var screens = phone.Run(FirstStartThen("network off", "pull", retry, "network on", retry,
                    "tap equipment_trajectory", "network off"));
                var offline = screens.After("pull");
                Assert.Contains("E-eService is unable to connect", offline);
                Assert.Contains("No network, please wait and try again later.", offline);
                Assert.DoesNotContain(NewestNotice, offline);
                Assert.DoesNotContain("MGA00101", offline);
                // Both retries use the same command, so AfterEach tells them apart: [0] is still
                // offline, and [1] has reloaded Home with the counts.
                var retries = AfterEach(screens, retry);
                Assert.Contains("No network, please wait", retries[0]);
                Assert.DoesNotContain("E-eService is unable to connect", retries[1]);
                Assert.Contains(Counts, retries[1]);
                // A web page hears of the lost network itself.
                Assert.Contains("Label: Unable to connect to server.", screens.Last);
            }
        }

        [Fact]
        public void WebPagesSignInSilentlyAndBackStepsThroughTheirHistory()
        {
            using (var phone = new Phone())
            {
                // Opens the manual filter as a web page and submits it with model and serial, then
                // backs twice. The first back steps through the web page's history and the second
                // leaves the page.
                var screens = phone.Run(FirstStartThen("tap EBookButton", "tap Operation Manual",
                    "web machineModel=MG120 serialNumber=MGA00101", "back", "back"));
                Assert.Contains("ecservice/#/machine/ebook/filter?", screens.After("tap Operation Manual"));
                // The filter form is there only for a signed-in H5 session.
                Assert.Contains("ecservice/machine/ebook/list?machineModel=MG120&serialNumber=MGA00101", screens.After("web machineModel=MG120 serialNumber=MGA00101"));
                var backs = AfterEach(screens, "back");
                Assert.Contains("== MachineEBookQueryPage", backs[0]);
                Assert.Contains("ecservice/#/machine/ebook/filter?", backs[0]);
                Assert.Contains("== EBookPage", backs[1]);
            }
        }

        [Fact]
        public void WithoutTheirRolesShortcutsSayNoAccessAndBindCountsDoNothing()
        {
            using (var phone = new Phone())
            {
                // A first start creates the PIN and signs the user in. The permissions are removed
                // afterwards, so the next run builds Home without them.
                phone.Run(Phone.FirstStart());
                lock (phone.Store)
                    phone.Store.UserByLogin(Phone.Dealer).Permissions.RemoveAll(p => p == "MenuEBook" || p == "EquipmentBind");
                // After each message, Return closes it and a 500 ms wait follows before the next
                // shortcut. The last tap is on the Pending count.
                var screens = phone.Run(PinThen("tap EBookButton", "tap Return", "wait 500", "tap EqptBindButton", "tap Return", "wait 500", "tap Pending"));
                Assert.Contains("ImageButton EBookButton: index_ebookoffline", screens.After("tap 7"));
                Assert.Contains("Label MessageLabel: No access to this manual.", screens.After("tap EBookButton"));
                Assert.Contains("Label MessageLabel: No access rights for this module.", screens.After("tap EqptBindButton"));
                // With EquipmentBind, tapping Pending opens the equipment list, as the shortcuts
                // test shows; without it, Home stays open with no popup.
                Assert.Contains("== IndexPage", screens.Last);
                Assert.DoesNotContain("-- popup", screens.Last);
            }
        }

        [Fact]
        public void AnExpiredTokenIsRefreshed()
        {
            // The portal argument 0.05 minutes is 3 seconds, so the 4000 ms wait below outlasts
            // the access token.
            using (var phone = new Phone("--TokenMinutes", "0.05"))
            {
                phone.Run(Phone.FirstStart());
                // Without a sign-in session, only the refresh token can renew the access token.
                lock (phone.Store)
                    Forget(phone.Store, "signInSessions");
                // After the wait the pull needs a new access token, and Home with its counts shows
                // that the refresh token got one.
                var screens = phone.Run(PinThen("wait 4000", "pull"));
                Assert.Contains("== IndexPage", screens.Last);
                Assert.Contains(Counts, screens.Last);
            }
        }

        [Fact]
        public void ARefusedRefreshAsksToSignInAgain()
        {
            using (var phone = new Phone())
            {
                phone.Run(Phone.FirstStart());
                // With every token and session gone, the app cannot refresh, so after the PIN the
                // portal's sign-in page opens as a modal.
                lock (phone.Store)
                    Forget(phone.Store, "accessTokens", "refreshTokens", "signInSessions");
                // This one web command signs in again on that modal page, and the run ends on Home
                // with its counts.
                var screens = phone.Run(PinThen("web cwsUID=demo.dealer password=Dealer#2024"));
                Assert.Contains("== LoginPage (modal)", screens.After("tap 7"));
                Assert.Contains("login.htm", screens.After("tap 7"));
                Assert.Contains("== IndexPage", screens.Last);
                Assert.Contains(Counts, screens.Last);
            }
        }

        /// <summary>What each run of the command printed, in order.</summary>
        internal static string[] AfterEach(Screens screens, string command) =>
            ("\n" + screens.All).Split("\n> ").Where(part => part.StartsWith(command + "\n")).Select(part => part.Substring(command.Length + 1)).ToArray();

        /// <summary>The portal forgets the tokens or sign-in sessions it gave (as when it restarts).</summary>
        static void Forget(Store store, params string[] grants)
        {
            // Each name must be a private instance field of Store holding an IDictionary. For any
            // other name GetField returns null and the next call throws, failing the test. Clear
            // empties the running portal's own map in place.
            foreach (var name in grants)
                ((IDictionary)typeof(Store).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(store)).Clear();
        }
    }
}
