/*
 * Creates bind requests and browses the bind request list through scripted phone sessions,
 * checking both the screen text and the portal store behind it. Each test joins the first-start
 * steps with its own commands, runs them in one session and reads the screen shown after a chosen
 * command or at the end. The store is locked while the tests read it.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    /// <summary>Bind requests (jobs 22-23) as the dealer demo.dealer makes and reads them.</summary>
    public class BindRequestTests
    {
        /// <summary>
        /// The two taps that open the create page; the three create tests begin with them.
        /// </summary>
        static readonly string[] ToCreate = { "tap Equipment", "tap Create Binding Application" };

        /// <summary>The serial number on the page's keypad.</summary>
        static IEnumerable<string> Keys(string serial) => serial.Select(c => "tap " + c);

        /// <summary>
        /// Flattens the step groups, in order, after the first-start steps into one array for
        /// Phone.Run.
        /// </summary>
        static string[] Commands(params IEnumerable<string>[] parts) => Phone.FirstStart().Concat(parts.SelectMany(p => p)).ToArray();

        /// <summary>
        /// Counts the store's requests for one serial number; the refused-submit test compares it
        /// before and after.
        /// </summary>
        static int Requests(Phone phone, string serial)
        {
            lock (phone.Store)
                return phone.Store.BindRequests.Count(b => b.SerialNumber == serial);
        }

        [Fact]
        public void BindRequestIsCreatedWithTheChosenDealerAndIndustry()
        {
            using (var phone = new Phone())
            {
                // Next looks the serial up, the BoxView opens the dealer list, item 1 chooses the
                // second dealer (D002), picker entry 1 sets the industry (MINE), and Submit then
                // Close return to the list.
                var screens = phone.Run(Commands(ToCreate, Keys("TTA00503"), new[]
                {
                    "tap ButtonNext", "tap BoxView#1", "item ListView#1 1", "pick Picker#1 1", "tap Submit", "tap Close",
                }));

                Assert.Contains("Label EquipmentModelEntry: TT60", screens.After("tap ButtonNext"));
                Assert.Contains("Label DealerLabel: North Construction Machinery Co., Ltd.", screens.After("item ListView#1 1"));
                Assert.Contains("Submitted successfully! Please wait patiently for the approval result.", screens.After("tap Submit"));
                Assert.Contains("== BindRequestListPage", screens.Last);
                Assert.Contains("  0: TTA00503 | Awaiting Approval", screens.Last);
                lock (phone.Store)
                {
                    var request = phone.Store.BindRequests.Single(b => b.SerialNumber == "TTA00503");
                    Assert.Equal("D002", request.DealerCode);
                    Assert.Equal("TT60", request.Model);
                    Assert.Equal("MINE", request.IndustryCode);
                    Assert.Equal(Phone.Dealer, request.Applicant);
                    Assert.Equal("30", request.Status);
                }
            }
        }

        [Fact]
        public void ShortOrUnknownSerialNumberIsWrong()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Commands(ToCreate, Keys("ZZZ00000"), new[] { "tap ButtonNext", "tap Return" },
                    Keys("TTA00"), new[] { "tap ButtonNext", "tap Return" }, Keys("503"), new[] { "tap ButtonNext" }));

                // Unknown, then 5 characters: both refused; the 8 characters of TTA00503 then go through.
                Assert.Equal(2, screens.All.Split("Label MessageLabel: Wrong Serial Number").Length - 1);
                Assert.Contains("Label EquipmentModelEntry: TT60", screens.Last);
            }
        }

        [Fact]
        public void BoundMachineIsRefusedByTheServer()
        {
            using (var phone = new Phone())
            {
                int before = Requests(phone, "MGA00102");
                var screens = phone.Run(Commands(ToCreate, Keys("MGA00102"), new[] { "tap ButtonNext", "tap Submit" }));

                // The failure message appears and the create page stays open instead of moving on
                // to the list.
                Assert.Contains("Label MessageLabel: Submission failed.", screens.Last);
                Assert.Contains("== CreateBindRequestPage", screens.Last);
                Assert.Equal(before, Requests(phone, "MGA00102"));
            }
        }

        [Fact]
        public void BindRequestListTabsSearchDealerFilterAndDetail()
        {
            using (var phone = new Phone())
            {
                // Approved narrows the tab, the MGA search runs when the search bar is tapped, All
                // then shows that search's results, clearing the search and committing the dealer
                // filter North leaves one request, and item 0 opens its detail.
                var screens = phone.Run(Commands(new[]
                {
                    "tap Equipment", "tap Binding Application List", "tap Approved (3)", "type searchBar MGA", "tap searchBar",
                    "tap All (2)", "type searchBar ", "tap toolbar_filter0", "type SearchBar#1 North", "tap Commit", "item EquipmentListView 0",
                }));

                // Each tab label carries its count, and the brackets mark the selected tab;
                // Awaiting 1, Approved 3 and Reject 1 add up to All 5.
                Assert.Contains("tabs: [All (5)] | Awaiting (1) | Approved (3) | Reject (1)", screens.After("tap Binding Application List"));
                Assert.DoesNotContain("Awaiting Approval", screens.After("tap Approved (3)"));
                Assert.Contains("  0: MGA00101 | Approved", screens.After("tap searchBar"));
                // Under Approved the MGA search finds one request, while All then shows a second
                // one, so the search stays applied when the tab changes.
                Assert.DoesNotContain("  1: ", screens.After("tap searchBar"));
                Assert.Contains("  1: MGA00101 | Approved", screens.After("tap All (2)"));
                Assert.Contains("tabs: [All (1)] | Awaiting (0) | Approved (0) | Reject (1)", screens.After("tap Commit"));
                Assert.Contains("  0: MGA00103 | Rejected", screens.After("tap Commit"));
                Assert.Contains("== BindRequestDetailPage", screens.Last);
                Assert.Contains("Label: The serial number does not match the invoice.", screens.Last);
            }
        }
    }
}
