/*
 * Drives the fence screens through scripted phone sessions: the list and its search, the map of
 * all fences with its filter, creating circle and quadrilateral fences, editing, adding machines,
 * deleting, and the limits on fences and machines. Results are checked in the screen text and in
 * the store's Fence records, which are read under a lock on the store. Tests that go on after a
 * first run start the second one with Phone.EnterPin instead of the first-start steps, and the
 * store keeps whatever the first session saved.
 */
using System.Linq;
using PortalServer;
using Xunit;

namespace QuadaFen.Tests
{
    public class FenceTests
    {
        /// <summary>
        /// Puts the first-start steps and the two taps that open the fence list ahead of the given
        /// commands.
        /// </summary>
        static string[] ToFences(params string[] commands) =>
            Phone.FirstStart().Concat(new[] { "tap Equipment", "tap Fence" }).Concat(commands).ToArray();

        /// <summary>The create page, its map (a circle) and the summary page.</summary>
        static readonly string[] NewCircleFence =
        {
            "tap toolbar_plus", "type FenceNameEntry Test yard", "tap EnterAlert", "tap Next",
            "web latlon=31.30,120.60 radius=500", "tap NextBtn",
        };

        /// <summary>
        /// Gives null when no fence has that name and throws when more than one does.
        /// </summary>
        static Fence FenceNamed(Phone phone, string name)
        {
            lock (phone.Store)
                return phone.Store.Fences.SingleOrDefault(f => f.FenceName == name);
        }

        [Fact]
        public void FenceListSearchAndMapOfAllFencesWithFilter()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(ToFences("type searchBar MGA00102", "tap searchBar",
                    "tap Map", "tap toolbar_filter0", "type serialNumber MGA00101", "tap MotorGraderLabel", "tap Commit"));
                // The list starts with three fences: Suzhou yard (on, three machines), Nanjing
                // site and Shanghai depot (off).
                Assert.Contains("0: 1 - | Suzhou yard | Fence Status: | On | Number of Equipments: | 3", screens.After("tap Fence"));
                Assert.Contains("2: 3 - | Shanghai depot | Fence Status: | Off", screens.After("tap Fence"));
                Assert.Contains("0: 2 - | Nanjing site", screens.After("tap searchBar"));
                Assert.DoesNotContain("Suzhou yard", screens.After("tap searchBar"));
                Assert.Contains("== FenceMapPage", screens.After("tap Map"));
                Assert.Contains("ecservice/#fenceMap?query=", screens.After("tap Map"));
                // The filter reaches the map as URL-encoded JSON in the query: contains Y, the
                // typed serial number, an empty model-name list and the MG type chosen with the
                // motor grader label.
                Assert.Contains("fenceMap?query=%7b%22contains%22%3a%22Y%22%2c%22serialNumbers%22%3a%22MGA00101%22%2c%22machineModelNames%22%3a%5b%5d%2c%22machineTypes%22%3a%5b%22MG%22%5d%7d",
                    screens.After("tap Commit"));
            }
        }

        [Fact]
        public void CreateCircleFenceOnTheMapAndSave()
        {
            using (var phone = new Phone())
            {
                // Confirm Save stores the fence, and ButtonLeft on the success popup goes back to
                // the list.
                var screens = phone.Run(ToFences(NewCircleFence.Concat(new[] { "tap Confirm Save", "tap ButtonLeft" }).ToArray()));
                Assert.Contains("WebView FenceCreateMapWebView: https://www.portal.example/ecservice/#/fenceCreateCircle", screens.After("tap Next"));
                Assert.Contains("Label FenceName: Test yard", screens.After("tap NextBtn"));
                Assert.Contains("Label AlertRules: Enter Alert", screens.After("tap NextBtn"));
                Assert.Contains("Label TitleLabel: Submitted successfully.", screens.After("tap Confirm Save"));
                Assert.Contains("== FenceListPage", screens.After("tap ButtonLeft"));
                Assert.Contains("Test yard", screens.After("tap ButtonLeft"));
                var fence = FenceNamed(phone, "Test yard");
                Assert.NotNull(fence);
                Assert.Equal(Phone.Dealer, fence.Owner);
                // The web command stands for the map's answer: the centre 31.30,120.60 and the
                // radius 500, both kept as text.
                Assert.Equal(("Circle", "31.30,120.60", "500"), (fence.FenceType, fence.LatLon, fence.Radius));
                // With only EnterAlert tapped, the in-rule is 1 and the out-rule 0, and the new
                // fence is saved with status 0.
                Assert.Equal(("1", "0", "0"), (fence.InRule, fence.OutRule, fence.FenceStatus));

                // The tab tapped on the create page goes back to the tab's first page.
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "tap Equipment", "tap Fence", "tap toolbar_plus", "tap Equipment" }).ToArray());
                Assert.Contains("== EquipmentManagementPage", screens.Last);
            }
        }

        [Fact]
        public void CreateQuadrilateralFenceSavesItsType()
        {
            using (var phone = new Phone())
            {
                // Tapping Rectangle selects the four-corner shape; the web command then gives the
                // four corners, separated by semicolons.
                var screens = phone.Run(ToFences("tap toolbar_plus", "type FenceNameEntry Quad yard", "tap EnterAlert", "tap Rectangle", "tap Next",
                    "web latlon=31.20,121.40;31.20,121.41;31.19,121.41;31.19,121.40", "tap NextBtn", "tap Confirm Save"));
                Assert.Contains("ecservice/#/fenceCreateSquare", screens.After("tap Next"));
                Assert.Contains("Label FenceType: Rectangle", screens.After("tap NextBtn"));
                // The summary page labels the shape Rectangle, but the store records it as
                // Quadrilateral.
                Assert.Equal("Quadrilateral", FenceNamed(phone, "Quad yard").FenceType);
            }
        }

        [Fact]
        public void FenceDetailEditAddEquipmentAndDelete()
        {
            using (var phone = new Phone())
            {
                // List item 2 (Shanghai depot, fence ID 3) is opened through its status text; the
                // edit renames it, switches it on and adds the exit alert, and Add Equipment then
                // picks items 0 and 2 of its list.
                var screens = phone.Run(ToFences(
                    "item FenceListView 2 Fence Status:", "tap Edit Fence", "type FenceNameEntry Pudong depot", "tap FenceStatusSwitch", "tap ExitAlert",
                    "tap Next", "tap Confirm Save", "tap ButtonLeft",
                    "item FenceListView 2 Fence Status:", "tap Add Equipment", "item FenceAddEquipmentListView 0", "item FenceAddEquipmentListView 2", "tap CompleteBtn"));
                Assert.Contains("WebView CurrentWebView: https://www.portal.example/ecservice/#/fenceMap?query=%7b%22fenceID%22%3a%223%22%7d", screens.After("item FenceListView 2 Fence Status:"));
                Assert.Contains("Label FenceType: Rectangle", screens.After("tap Next"));
                Assert.Contains("Label AlertRules: Enter Alert, Warring", screens.After("tap Next"));
                Assert.Contains("2: 3 - | Pudong depot | Fence Status: | On", screens.After("tap ButtonLeft"));
                Assert.Contains("2: 3 - | Pudong depot | Fence Status: | On | Number of Equipments: | 2", screens.After("tap CompleteBtn"));
                var fence = FenceNamed(phone, "Pudong depot");
                Assert.Equal(("3", "Quadrilateral", "1", "1", "1"), (fence.FenceID, fence.FenceType, fence.FenceStatus, fence.InRule, fence.OutRule));
                Assert.Equal("31.2400,121.5200;31.2400,121.5350;31.2300,121.5350;31.2300,121.5200", fence.LatLon);
                // Items 0 and 2 of the add list are MGA00101 and MGB00201, which matches the count
                // of 2 on the list screen.
                Assert.Equal(new[] { "MGA00101", "MGB00201" }, fence.SerialNumbers);

                // A second session, opened with the PIN, deletes the fence: the dustbin asks for
                // confirmation in a tips popup, and ConfirmButton deletes it.
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "tap Equipment", "tap Fence",
                    "item FenceListView 2 Fence Status:", "tap global_dustbin", "tap ConfirmButton", "tap ButtonLeft" }).ToArray());
                Assert.Contains("-- popup PopupTips", screens.After("tap global_dustbin"));
                Assert.Contains("Label TitleLabel: Fence deleted successfully.", screens.After("tap ConfirmButton"));
                Assert.DoesNotContain("Pudong depot", screens.After("tap ButtonLeft"));
                lock (phone.Store)
                    Assert.DoesNotContain(phone.Store.Fences, f => f.FenceID == "3");
            }
        }

        [Fact]
        public void TenFencesReachTheUpperLimit()
        {
            using (var phone = new Phone())
            {
                // Seven extra fences owned by the dealer join the three already there to make ten,
                // so the plus button shows the limit alert instead of opening the create page.
                lock (phone.Store)
                    for (int i = 0; i < 7; i++)
                        phone.Store.Fences.Add(new Fence { FenceID = (20 + i).ToString(), Owner = Phone.Dealer, FenceName = "Extra " + i,
                            FenceType = "Circle", FenceStatus = "1", InRule = "1", OutRule = "0", LatLon = "31.30,120.60", Radius = "100" });
                var screens = phone.Run(ToFences("tap toolbar_plus"));
                var shown = screens.After("tap toolbar_plus");
                Assert.Contains("== FenceListPage", shown);
                Assert.Contains("-- popup PopupAlert\nLabel TitleLabel: Notice\nLabel MessageLabel: The number of fences has reached the upper limit.", shown.Replace("\r", ""));
            }
        }

        [Fact]
        public void AtMostHundredMachinesGoIntoAFence()
        {
            using (var phone = new Phone())
            {
                // 94 extra bound machines push the add list past 100 entries; with the six
                // machines already listed, the last one, WLZ10093, ends up at index 100.
                lock (phone.Store)
                    for (int i = 0; i < 94; i++)
                        phone.Store.Equipment.Add(new Equipment { SerialNumber = "WLZ" + (10000 + i), Model = "WL950", DealerCode = "D001", Bound = true, EqId = 5000 + i });
                // Select All takes the first 100 and warns; tapping item 100 afterwards is refused
                // with No more devices.
                var screens = phone.Run(ToFences(NewCircleFence.Concat(new[] { "tap Add Equipment", "tap ButtonLeft", "tap Select All", "tap ButtonLeft",
                    "item FenceAddEquipmentListView 100", "tap ButtonLeft", "tap CompleteBtn" }).ToArray()));
                Assert.Contains("100: WLZ10093", screens.After("tap Select All"));
                Assert.Contains("Label MessageLabel: Up to 100 machines can be viewed.", screens.After("tap Select All"));
                Assert.Contains("-- popup PopupAlert\nLabel TitleLabel: Warning\nLabel MessageLabel: No more devices", screens.After("item FenceAddEquipmentListView 100").Replace("\r", ""));
                var serials = FenceNamed(phone, "Test yard").SerialNumbers;
                // Exactly indices 0 to 99 are saved, so the 101st machine stays out.
                Assert.Equal(100, serials.Count);
                Assert.DoesNotContain("WLZ10093", serials);
            }
        }
    }
}
