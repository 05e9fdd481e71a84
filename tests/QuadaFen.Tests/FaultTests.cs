/*
 * Checks the fault screens through scripted phone sessions: the fleet fault alert list with its
 * machine-type filter, the statistics web page and the fault popup, and the single-machine fault
 * list with its start-date, sort and code filters. Dates sent to the pickers are counted back from
 * today, so the tests pass on any day, and the expected picker text follows the host's culture.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    public class FaultTests
    {
        /// <summary>A date as the host's date pickers show it (the host's culture, else en-US).</summary>
        static string Shown(DateTime date) =>
            date.ToString("d", CultureInfo.CurrentUICulture.Name.Length > 0 ? CultureInfo.CurrentUICulture : new CultureInfo("en-US"));

        [Fact]
        public void FaultAlertListFilterMachineFaultsAndStatistics()
        {
            using (var phone = new Phone())
            {
                // The filter picks the wheel loader type and commits, which drops the MGA00101
                // row; Fault List then opens the list, and item 0 opens the popup for WLA00301.
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap Equipment", "tap Fault Alert",
                    "tap toolbar_filter0", "tap WheelLoaderLabel", "tap Commit", "tap Fault Statistic", "tap Fault List", "item FaultListView 0" }).ToArray());
                Assert.Contains("0: WLA00301 | Times | 4", screens.After("tap Fault Alert"));
                Assert.Contains("MGA00101 | Times | 3", screens.After("tap Fault Alert"));
                Assert.Contains("1: WLB00401 | Times | 2", screens.After("tap Commit"));
                Assert.DoesNotContain("MGA00101", screens.After("tap Commit"));
                Assert.Contains("WebView FaultStatisticWebView: https://www.portal.example/ecservice/#faultChart?query=", screens.After("tap Fault Statistic"));
                var popup = screens.After("item FaultListView 0");
                Assert.Contains("-- popup PopupFault", popup);
                // The popup lists that machine's faults with their grades, row 0 graded 高 and row
                // 3 graded 低.
                Assert.Contains("0: WLA00301 | 高 | Report Time: |", popup);
                Assert.Contains("Transmission oil temperature high", popup);
                Assert.Contains("3: WLA00301 | 低", popup);
            }
        }

        [Fact]
        public void SingleMachineFaultListFilteredByStartDate()
        {
            using (var phone = new Phone())
            {
                // Ten days back lies inside the range that the last test shows is refused beyond
                // thirty days; the second filter then asks for code XYZ, which matches nothing.
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap Fault List", "tap toolbar_filter0",
                    "pick StartDate " + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), "tap Commit",
                    "tap toolbar_filter1", "type faultCode XYZ", "tap Confirm" }).ToArray());
                Assert.Contains("== SingleFaultListPage:  MGA00101 Fault List", screens.After("tap Fault List"));
                // Before any filter is committed, the list is not drawn at all.
                Assert.DoesNotContain("List SingleFaultListView", screens.After("tap Fault List"));
                var list = screens.After("tap Commit");
                Assert.Contains("0: MGA00101 | 高 | Report Time: |", list);
                Assert.Contains("SPN 110 FMI 0 | Fault Description:: | Engine coolant temperature high", list);
                Assert.Contains("1: MGA00101 | 中", list);
                // Only two of MGA00101's faults fall inside the last ten days.
                Assert.DoesNotContain("2: MGA00101", list);
                // A filter that finds nothing after one that found some shows the empty tip.
                Assert.Contains("Label: No machine information obtained.", screens.Last);
            }
        }

        /// <summary>The filter's sort by grade reaches the portal (a newer low fault goes last); Reset clears the filter.</summary>
        [Fact]
        public void SingleMachineFaultListSortedByGradeAndFilterReset()
        {
            using (var phone = new Phone())
            {
                // Added under the store lock before the session starts; at one hour old it falls
                // inside the ten-day start date.
                lock (phone.Store)
                    phone.Store.Faults.Add(new PortalServer.Fault { SerialNumber = "MGA00101", At = PortalServer.Store.Now().AddHours(-1), Grade = "低", Code = "SPN 97 FMI 3", Description = "Water in fuel" });
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap Fault List", "tap toolbar_filter0",
                    "pick StartDate " + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), "pick SortByPicker 1", "tap Commit", "tap toolbar_filter1", "tap Reset" }).ToArray());
                var list = screens.After("tap Commit");
                Assert.Contains("0: MGA00101 | 高", list);
                Assert.Contains("1: MGA00101 | 中", list);
                Assert.Contains("2: MGA00101 | 低", list);
                // After Reset the picker shows its placeholder again, not the chosen sort.
                Assert.Contains("Picker SortByPicker: (Sort By)", screens.After("tap Reset"));
            }
        }

        [Fact]
        public void StartDateOlderThanThirtyDaysIsRefusedAndReset()
        {
            using (var phone = new Phone())
            {
                // Forty days back is outside the allowed range, so Commit leaves the filter popup
                // open.
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap Fault List", "tap toolbar_filter0",
                    "pick StartDate " + DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd"), "tap Commit" }).ToArray());
                var shown = screens.After("tap Commit");
                Assert.Contains("-- popup SingleFaultFilterPage", shown);
                // The refused date is put back to today, written as the host's date picker shows
                // it.
                Assert.Contains("DatePicker StartDate: " + Shown(DateTime.Today), shown);
                // Carriage returns are stripped so that the two-line match works whether the
                // screen text ends its lines with CRLF or LF.
                Assert.Contains("-- popup PopupToast\nLabel MessageLabel: Event Code/Grade", shown.Replace("\r", ""));
            }
        }
    }
}
