/*
 * Drives the manual screens (operation and parts e-books, maintenance parts, service manual)
 * through Phone after the first-start sign-in. After each web command the checks read which page
 * or URL the app shows next. A download ends in the share sheet, and SharedFile takes the saved
 * file's path from that one printed line; the tests then open the file and check it is a PDF with
 * the expected text.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    public class ManualTests
    {
        /// <summary>
        /// The same path serves every machine: sign in, open the operation-manual query, submit
        /// model and serial, tap download, and pick External Storage in the dialog that follows.
        /// </summary>
        static string[] ToMachineEBook(string model, string serialNumber) => Phone.FirstStart().Concat(new[] { "tap EBookButton", "tap Operation Manual",
            "web machineModel=" + model + " serialNumber=" + serialNumber, "tap global_downloadebook", "tap External Storage" }).ToArray();

        /// <summary>The file of the "[phone] Share.RequestAsync … file=…" line.</summary>
        static string SharedFile(string text) =>
            text.Split('\n').Single(line => line.StartsWith("[phone] Share.RequestAsync ")).Split(new[] { " file=" }, 2, System.StringSplitOptions.None)[1].TrimEnd('\r');

        /// <summary>
        /// The saved file lies under the test's temporary data folder, named quadafen-test-, so it
        /// can be read straight from disk; the PDF names the serial inside.
        /// </summary>
        [Fact]
        public void MachineEBookQueryAndPdfDownload()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(ToMachineEBook("MG120", "MGA00101"));
                Assert.Contains("WebView MachineEBookQueryWebView: https://www.portal.example/ecservice/#/machine/ebook/filter", screens.After("tap Operation Manual"));
                Assert.Contains("ecservice/machine/ebook/list?machineModel=MG120&serialNumber=MGA00101", screens.After("web machineModel=MG120 serialNumber=MGA00101"));
                Assert.Contains("-- dialog: Preview or Download...", screens.After("tap global_downloadebook"));
                var file = SharedFile(screens.After("tap External Storage"));
                Assert.Contains("quadafen-test-", file);
                Assert.EndsWith("E-Book_MG120_MGA00101.pdf", file);
                var pdf = File.ReadAllText(file);
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("(Serial number: MGA00101)", pdf);
            }
        }

        [Fact]
        public void ModelWithoutEBookGetsNoEBookToast()
        {
            using (var phone = new Phone())
            {
                var shown = phone.Run(ToMachineEBook("SC53", "SCA00601")).After("tap External Storage");
                // Replace drops the carriage returns that AppendLine in Screens adds on Windows,
                // so the two-line match works on any platform.
                Assert.Contains("-- popup PopupToast\nLabel MessageLabel: No Manual", shown.Replace("\r", ""));
                Assert.DoesNotContain("[phone] Share", shown);
            }
        }

        /// <summary>
        /// The two backs leave the material list and then the parts query; After reads the screen
        /// of the second back.
        /// </summary>
        [Fact]
        public void PartsEBookAuxiliaryListAndPeriodicMaintenanceParts()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap EBookButton", "tap Parts List", "web modelType=WL950", "tap global_scan",
                    "back", "back", "tap Maintenance Schedule-Maintenance Items List", "tap Home", "network off" }).ToArray());
                Assert.Contains("WebView PartsEBookQueryWebView: https://www.portal.example/ecservice/#/parts/ebook/filter", screens.After("tap Parts List"));
                Assert.Contains("WebView PartsEBookQueryWebView: https://www.portal.example/ecservice/#/parts/material/list?modelType=WL950", screens.After("tap global_scan"));
                Assert.Contains("== EBookPage", screens.After("back"));
                Assert.Contains("WebView PeriodMaintenancePartsQueryWebView: https://www.portal.example/ecservice/#/period/parts/list", screens.After("tap Maintenance Schedule-Maintenance Items List"));
                // The closed pages no longer hear the phone losing its network.
                Assert.Contains("== IndexPage", screens.Last);
                Assert.DoesNotContain("PopupToast", screens.Last);
            }
        }

        /// <summary>
        /// A video link opens the player page, back returns to the query page, and an empty video
        /// with a content ID opens the PDF preview, whose URL also carries the signed-in dealer in
        /// cert.
        /// </summary>
        [Fact]
        public void ServiceManualPreviewDownloadAndVideo()
        {
            using (var phone = new Phone())
            {
                const string video = "https://www.portal.example/ecservice/video/1001.mp4";
                var screens = phone.Run(Phone.FirstStart().Concat(new[] { "tap ServiceManualButton", "web video=" + video, "wait 500", "back",
                    "web contentID=1001 language=en-US video=", "wait 600", "tap global_downloadmanual", "tap External Storage" }).ToArray());
                Assert.Contains("WebView ServiceManualQueryWebView: https://www.portal.example/ecservice/#/main/ServiceManual?SelectMachine=&SelectSerialnumber=", screens.After("tap ServiceManualButton"));
                Assert.Contains("WebView PdfPreviewWebView: https://www.portal.example/ecservice/#/ServiceManual/ServiceManualDetail?contentID=1001&language=en-US&cert=demo.dealer,EC_DEALER01",
                    screens.After("wait 600"));
                Assert.Contains("== ServiceManualMediaAndroidPlayerPage", screens.After("wait 500"));
                Assert.Contains("WebView MediaPlayerWebView: " + video, screens.After("wait 500"));
                Assert.Contains("== ServiceManualQueryPage", screens.After("back"));
                // The service manual is saved and shared the same way as the e-book, with a file
                // name built from the content ID and the language.
                var file = SharedFile(screens.After("tap External Storage"));
                Assert.EndsWith("Service Maunual_1001_en-US.pdf", file);
                Assert.Contains("(WL950 Operation and Maintenance Manual)", File.ReadAllText(file));
            }
        }
    }
}
