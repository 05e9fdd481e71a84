using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    /// <summary>The Equipment tab (jobs 14-21) as the dealer demo.dealer uses it.</summary>
    public class EquipmentTests
    {
        /// <summary>
        /// ToGrader1 extends this path by opening row 0 of the list, which the later checks show is
        /// machine MGA00101.
        /// </summary>
        static readonly string[] ToList = { "tap Equipment", "tap Equipment Management List" };
        static readonly string[] ToGrader1 = ToList.Append("item EquipmentListView 0 Grader 1").ToArray();

        /// <summary>
        /// Flattens the given parts after the first-start commands, so every run built here starts
        /// with a fresh sign-in as the default dealer with the default PIN.
        /// </summary>
        static string[] Commands(params IEnumerable<string>[] parts) => Phone.FirstStart().Concat(parts.SelectMany(p => p)).ToArray();

        /// <summary>The serial numbers in the rows of a list on a screen.</summary>
        static List<string> Serials(string screen, string list = "EquipmentListView") =>
            screen.Split('\n').SkipWhile(l => !l.StartsWith("List " + list + ":")).Skip(1).TakeWhile(l => l.StartsWith("  "))
                .Select(l => l.Split('|').Select(p => p.Trim()).First(p => p.Length == 8 && char.IsDigit(p[7]))).ToList();

        /// <summary>
        /// Serials of the machines the list should show: bound, of dealer D001 or D002, and passing
        /// which, sorted by OrderBy's string order so they line up with the list's rows. The lock
        /// follows Phone.Store's rule, since the portal runs in this process and may touch these
        /// objects while a test reads them.
        /// </summary>
        static List<string> Expected(Phone phone, System.Func<PortalServer.Equipment, bool> which)
        {
            lock (phone.Store)
                return phone.Store.Equipment.Where(e => e.Bound && (e.DealerCode == "D001" || e.DealerCode == "D002") && which(e))
                    .Select(e => e.SerialNumber).OrderBy(s => s).ToList();
        }

        /// <summary>
        /// Every D001/D002 machine is bound before the run so all twelve appear; the first page
        /// holds ten, and each later step narrows the same list.
        /// </summary>
        [Fact]
        public void EquipmentListPagesSwitchesConnectionTabsAndSearches()
        {
            using (var phone = new Phone())
            {
                // This is done before Run, because the app only exists during Run and reads the
                // portal then; Expected below counts these machines too.
                lock (phone.Store)
                    foreach (var e in phone.Store.Equipment.Where(e => e.DealerCode == "D001" || e.DealerCode == "D002"))
                        e.Bound = true;
                var all = Expected(phone, e => true);
                var screens = phone.Run(Commands(ToList, new[] { "item EquipmentListView 9", "tap NotConnected", "type searchBar WLA", "tap searchBar" }));

                // Selecting row 9, the last row of a first page of ten, must bring in the
                // remaining two machines.
                Assert.Equal(12, all.Count);
                Assert.Equal(all.Take(10), Serials(screens.After("tap Equipment Management List")));
                Assert.Equal(all, Serials(screens.After("item EquipmentListView 9")));
                // The tab and the search combine: the last screen keeps only machines that are not
                // connected and whose serial starts with WLA.
                Assert.Equal(Expected(phone, e => !e.Connected), Serials(screens.After("tap NotConnected")));
                Assert.Equal(Expected(phone, e => !e.Connected && e.SerialNumber.StartsWith("WLA")), Serials(screens.Last));
            }
        }

        /// <summary>
        /// The filter accepts whole hours only; Expected spells out what the first dealer row
        /// (D001), wheel loaders and 100 to 3000 hours should leave.
        /// </summary>
        [Fact]
        public void EquipmentFilterNarrowsTheListAndKeepsTheHoursWhole()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToList, new[]
                {
                    "tap toolbar_filter0", "tap DealerLabel", "item ListView#1 0", "tap Confirm", "tap WheelLoaderLabel",
                    "type totalhourmin 1.5", "type totalhourmax ", "type totalhourmin 100", "type totalhourmax 3000", "tap Confirm",
                }));

                // A number that is not whole is undone; an emptied field becomes 0.
                Assert.Contains("Entry totalhourmin: 0\n", screens.After("type totalhourmin 1.5"));
                // Emptying the max field shows 0 rather than a blank, before 100 and 3000 are
                // typed.
                Assert.Contains("Entry totalhourmax: 0\n", screens.After("type totalhourmax "));
                // The toolbar icon's name changes from toolbar_filter0 to toolbar_filter1 while a
                // filter is set.
                Assert.Contains("ToolbarItem: toolbar_filter1", screens.Last);
                Assert.Equal(Expected(phone, e => e.DealerCode == "D001" && e.Model.StartsWith("WL") && e.TotalHours >= 100 && e.TotalHours <= 3000),
                    Serials(screens.Last));
                // Guards against both sides being empty, which would still pass the Equal check
                // above.
                Assert.Single(Serials(screens.Last));
            }
        }

        /// <summary>
        /// On the Map tab the same filter is sent as URL-escaped JSON in the web view's query, so
        /// the last screen is unescaped before its fields are matched.
        /// </summary>
        [Fact]
        public void EquipmentMapOverviewFilterRebuildsTheMapQuery()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToList, new[] { "tap Map", "tap toolbar_filter0", "tap Grid#2", "item ListView#1 0", "tap Confirm",
                    "tap MotorGraderLabel", "type totalhourmin 100", "tap Confirm" }));

                Assert.Contains("WebView EquipmentOverviewPageWebView: https://www.portal.example/ecservice/#EquipmentOverview?query=", screens.After("tap Map"));
                var query = System.Uri.UnescapeDataString(screens.Last);
                // The type MG comes from MotorGraderLabel and the model MG120 from row 0 of the
                // list opened by Grid#2; hours travel as the string "100", not as a number.
                Assert.Contains("\"machineTypeIdList\":[\"MG\"]", query);
                Assert.Contains("\"machineModelIdList\":[\"MG120\"]", query);
                Assert.Contains("\"totalHourMin\":\"100\"", query);
                Assert.Contains("ToolbarItem: toolbar_filter1", screens.Last);
            }
        }

        /// <summary>
        /// Opening row 0 lands on the real-time readings page; each value is matched as a whole
        /// label line, so "5.200" does not match "5.2001".
        /// </summary>
        [Fact]
        public void EquipmentDetailShowsReadingsUsageAndBasicInfo()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToGrader1, new[] { "tap Usage Data", "tap Basic Info", "tap Configuration Info" }));

                var readings = screens.After("item EquipmentListView 0 Grader 1");
                Assert.Contains("== RealTimeDataPage", readings);
                foreach (var reading in new[] { "5.200", "41.6L", "312.500", "2510.0L", "27.6V", "1450r/min", "86°C", "0.42MPa", "TM-2G" })
                    Assert.Contains("Label: " + reading + "\n", readings);
                // This also checks the order: the value label follows its caption directly.
                Assert.Contains("Label: Today's Total Hours\nLabel: 5.200\n", readings);
                // Usage Data opens a chart page whose URL carries the serial, followed by further
                // parameters after the ampersand.
                Assert.Contains("#charts?serialNumber=MGA00101&", screens.After("tap Usage Data"));
                Assert.Contains("Label: Grader 1\n", screens.After("tap Basic Info"));
                Assert.Contains("Label: Road building\n", screens.After("tap Basic Info"));
                Assert.Contains("Label: 4.4 L diesel, 93 kW", screens.Last);
            }
        }

        /// <summary>
        /// Save starts disabled; after the edits it sends name, industry and address to the portal,
        /// and the store, not only the screen, must hold them.
        /// </summary>
        [Fact]
        public void EditEquipmentInformationIsSavedOnTheServer()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToGrader1, new[]
                {
                    "tap Basic Info", "tap UpdateButton", "type Entry#1 Grader One", "pick Picker#2 1", "type Entry#3 20 Jinshan Road", "tap Save", "tap Close",
                }));

                Assert.Contains("Button: Save (disabled)", screens.After("tap UpdateButton"));
                Assert.Contains("Update submit successfully.", screens.After("tap Save"));
                Assert.Contains("== BasicInfoPage", screens.Last);
                Assert.Contains("Label: Grader One\n", screens.Last);
                lock (phone.Store)
                {
                    var grader = phone.Store.BySerial("MGA00101");
                    Assert.Equal("Grader One", grader.NameNote);
                    Assert.Equal("MINE", grader.IndustryCode);
                    Assert.Equal("20 Jinshan Road", grader.Address);
                }
            }
        }

        /// <summary>
        /// Both runs use one phone: the second skips the sign-in and enters only the PIN, because
        /// the data folder keeps what the first run signed in.
        /// </summary>
        [Fact]
        public void UnbindAsksFirstAndCancelKeepsTheMachineBound()
        {
            using (var phone = new Phone())
            {
                var cancelled = phone.Run(Commands(ToGrader1, new[] { "tap Basic Info", "tap UnbindButton", "tap CancelButton" }));

                Assert.Contains("Unbound machines are not visible. Delete and proceed?", cancelled.After("tap UnbindButton"));
                Assert.Contains("== BasicInfoPage", cancelled.Last);
                lock (phone.Store)
                    Assert.True(phone.Store.BySerial("MGA00101").Bound);

                var confirmed = phone.Run(Phone.EnterPin().Concat(ToGrader1).Concat(new[] { "tap Basic Info", "tap UnbindButton", "tap ConfirmButton", "tap Close" }).ToArray());

                Assert.Contains("Binding removed successfully.", confirmed.After("tap ConfirmButton"));
                Assert.Contains("== EquipmentListPage", confirmed.Last);
                // After Close the list is shown again, and the unbound serial is gone from the
                // screen as well as from the store.
                Assert.DoesNotContain("MGA00101", Serials(confirmed.Last));
                lock (phone.Store)
                    Assert.False(phone.Store.BySerial("MGA00101").Bound);
            }
        }

        /// <summary>
        /// The Driving Trajectory action of row 1 opens a web view on that row's serial, MGA00102.
        /// </summary>
        [Fact]
        public void DrivingTrajectoryOpensForTheMachine()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToList, new[] { "item EquipmentListView 1 Driving Trajectory" }));

                Assert.Contains("WebView DrivingTrajectoryPageWebView: https://www.portal.example/ecservice/#Trajectory?SN=MGA00102&", screens.Last);
            }
        }

        /// <summary>
        /// The report page's total is compared with counts from the store, once before and once
        /// after the motor-grader filter.
        /// </summary>
        [Fact]
        public void StatisticsReportFilterReloadsTheFiguresAndCharts()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(new[] { "tap Equipment", "tap Statistic Report", "tap toolbar_filter0", "tap MotorGraderLabel", "tap Confirm", "tap Statistical Reports" }));

                // SkipWhile stops at the caption line itself, so element 1 is the label right
                // after it, which holds the figure.
                string Total(string screen) => screen.Split('\n').SkipWhile(l => l != "Label: Total Equipment").ElementAt(1);
                Assert.Equal("Label: " + Expected(phone, e => true).Count, Total(screens.After("tap Statistic Report")));
                Assert.Equal("Label: " + Expected(phone, e => e.Model.StartsWith("MG")).Count, Total(screens.After("tap Confirm")));
                // The chart tab's URL carries the filter as escaped JSON, with the type group MG.
                Assert.Contains("\"Group\":[\"MG\"]", System.Uri.UnescapeDataString(screens.Last));
                Assert.Contains("WebView StatsReportWebView: https://www.portal.example/ecservice/#/reportCharts?query=", screens.Last);
            }
        }
    }
}
