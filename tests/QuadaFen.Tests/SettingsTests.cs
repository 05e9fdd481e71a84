/*
 * Drives the Settings pages through the app. Every test goes from the first start to Settings,
 * runs its steps, and checks the printed screens and, under the Store's lock, what the portal
 * received or changed. Run sends all commands before it reads any output, so a value produced
 * during a run, such as a verification code, is read from Store.Sent between two runs and typed in
 * the second. SetVersion changes the version the portal offers before a run, which is how the
 * update banner is tested.
 */
using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Adds "tap Setting" and "show" after the first start. Show prints the screen, so
        /// After("show") is Settings as first opened.
        /// </summary>
        static string[] FirstStartToSettings(params string[] commands) =>
            Phone.FirstStart().Concat(new[] { "tap Setting", "show" }).Concat(commands).ToArray();

        [Fact]
        public void ChangePhoneWithVerifyCode()
        {
            using (var phone = new Phone())
            {
                // The code button is disabled when the page opens. Once the number is typed, a tap
                // makes the portal send the code by SMS and the app report Send Code.
                var screens = phone.Run(FirstStartToSettings("tap Phone Number", "type PhoneEntry 13912345678", "tap VerificationCodeButton", "tap Return"));
                Assert.Contains("Button VerificationCodeButton: Get Verification Code (disabled)", screens.After("tap Phone Number"));
                Assert.Contains("Label MessageLabel: Send Code", screens.After("tap VerificationCodeButton"));
                string code;
                lock (phone.Store)
                    code = phone.Store.Sent.Last(line => line.StartsWith("[sms] 13912345678 ")).Split(' ').Last();

                // A second run, restarted with the PIN, because the code can be typed only in a
                // run that begins after it was read.
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "tap Setting", "show", "tap Phone Number",
                    "type PhoneEntry 13912345678", "type CodeEntry " + code, "tap CommitButton", "tap Close", "back" }).ToArray());
                Assert.Contains("Label MessageLabel: Changed Successfully!", screens.After("tap CommitButton"));
                Assert.DoesNotContain("[crash]", screens.After("tap Close"));
                // The number shown is masked: its first three and last four digits stay, and the
                // four between become stars.
                Assert.Contains("Label: 139****5678", screens.After("back"));
                lock (phone.Store)
                    Assert.Equal("13912345678", phone.Store.UserByLogin(Phone.Dealer).Mobile);
            }
        }

        [Fact]
        public void ChangeEmailRefusesTheSameAddressAndMailsTheNewOne()
        {
            using (var phone = new Phone())
            {
                // The user's current address gets a message and a disabled Commit. After a 2500 ms
                // wait the new address is typed and committed.
                var screens = phone.Run(FirstStartToSettings("tap E-Mail", "type EmailEntry wang.lei@dealer-east.example", "wait 2500",
                    "type EmailEntry new.mail@dealer-east.example", "tap CommitButton"));
                Assert.Contains("New email cannot be the same as original email.", screens.After("type EmailEntry wang.lei@dealer-east.example"));
                Assert.Contains("Button CommitButton: Commit (disabled)", screens.After("type EmailEntry wang.lei@dealer-east.example"));
                Assert.Contains("Label MessageLabel: please check your new email.", screens.After("tap CommitButton"));
                // The portal's outbox holds a confirm mail to the new address.
                lock (phone.Store)
                    Assert.Contains(phone.Store.Sent, line => line.StartsWith("[mail] new.mail@dealer-east.example confirm "));
            }
        }

        [Fact]
        public void DarkModeChosenByHand()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(FirstStartToSettings("tap Dark Mode", "tap Switch", "tap Dark Mode", "back"));
                Assert.Contains("Switch: off", screens.After("tap Switch"));
                Assert.Contains("Image Tick1: global_checked", screens.After("tap Switch"));
                Assert.Contains("Image Tick2: global_checked", screens.After("tap Dark Mode"));
                // Screens ends each line with Environment.NewLine, which is "\r\n" on Windows.
                // Dropping "\r" lets the two-line text joined by "\n" match on any platform.
                Assert.Contains("Label: Dark Mode\nLabel: Dark Mode", screens.After("back").Replace("\r", ""));
            }
        }

        [Fact]
        public void ContactUsByEmailAndPhone()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(FirstStartToSettings("tap Contact Us", "tap service@support.example", "tap Contact Number"));
                Assert.Contains("[phone] Email.ComposeAsync to=service@support.example", screens.After("tap service@support.example"));
                // Split into lines, so Assert.Contains looks for a whole line equal to the text,
                // not a substring; a line with more digits after the number would not pass.
                Assert.Contains("[phone] PhoneDialer.Open 4000000000", screens.After("tap Contact Number").Split('\n'));
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndUnlocksTheDebugMenu()
        {
            using (var phone = new Phone())
            {
                // Each link on the version page goes to the launcher. Seven taps on the logo then
                // open the hidden Debug dialog, which the last output shows.
                var screens = phone.Run(FirstStartToSettings(new[] { "tap About", "tap BeianHyperlink", "tap Asia Pacific", "tap Learn more" }
                    .Concat(Enumerable.Repeat("tap global_semlogo", 7)).ToArray()));
                Assert.Contains("Label label_version: 4.0.0", screens.After("tap About"));
                Assert.Contains("[phone] Launcher.OpenAsync https://beian.miit.gov.cn", screens.After("tap BeianHyperlink"));
                Assert.Contains("[phone] Launcher.OpenAsync https://www.vendor.example/asia-pacific", screens.After("tap Asia Pacific"));
                Assert.Contains("[phone] Launcher.OpenAsync https://www.vendor.example/", screens.After("tap Learn more"));
                Assert.Contains("-- dialog: Debug", screens.Last);
                Assert.Contains("[1 Second Show PIN]", screens.Last);
            }
        }

        [Fact]
        public void FeedbackFormReachesThePortal()
        {
            using (var phone = new Phone())
            {
                // The feedback button opens a web page for MenuEBook, and the web command fills
                // and submits its text field.
                var screens = phone.Run(FirstStartToSettings("tap Feedback", "tap feedback_ebook", "web text=Helpful"));
                Assert.Contains("Image: feedback_equipment", screens.After("tap Feedback"));
                Assert.Contains("/ecservice/feedback?functionCode=MenuEBook", screens.After("tap feedback_ebook"));
                // The portal records the sender, the function code from the page's address and the
                // text.
                lock (phone.Store)
                    Assert.Contains(phone.Store.FeedbackReceived, f => f.User == Phone.Dealer && f.FunctionCode == "MenuEBook" && f.Text == "Helpful");
            }
        }

        /// <summary>
        /// The portal's version is compared part by part with the app's 4.0.0.0: a lower one
        /// (though with a higher later part) shows no banner, a higher one shows it on Home and
        /// in Settings, where a tap opens the download address.
        /// </summary>
        [Fact]
        public void UpdateBannerOnlyForAHigherVersion()
        {
            using (var phone = new Phone())
            {
                SetVersion(phone, "3.10.0.0");
                var screens = phone.Run(FirstStartToSettings());
                Assert.DoesNotContain("new version update android", screens.All);

                SetVersion(phone, "4.0.0.1");
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "tap Setting", "show", "tap new version update android" }).ToArray());
                Assert.Contains("Label: new version update android", screens.After("tap 7"));
                Assert.Contains("Label: new version update android", screens.After("show"));
                Assert.DoesNotContain("Phone Number", screens.After("show"));
                Assert.Contains("[phone] Launcher.OpenAsync https://www.portal.example/ecapi/app/android", screens.After("tap new version update android"));
            }
        }

        /// <summary>Sign out ends the portal's session (the sign-in form shows) and the PIN: another user sets a new one.</summary>
        [Fact]
        public void SignOutShowsTheSignInFormAndClearsThePin()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(FirstStartToSettings("tap Sign Out", "web cwsUID=intl.customer password=Customer#2024"));
                Assert.Contains("== LoginPage", screens.After("tap Sign Out"));
                Assert.Contains("login.htm", screens.After("tap Sign Out"));
                Assert.Contains("Label IsSetPinLabel: Login PIN", screens.After("web cwsUID=intl.customer password=Customer#2024"));
            }
        }

        /// <summary>
        /// Single needs exactly one ECAndroid entry and throws on none or several, failing the
        /// test.
        /// </summary>
        static void SetVersion(Phone phone, string version)
        {
            lock (phone.Store)
                phone.Store.AppVersions.Single(v => v.AppType == "ECAndroid").VersionNo = version;
        }
    }
}
