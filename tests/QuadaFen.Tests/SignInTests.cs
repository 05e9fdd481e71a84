using System.Linq;
using Xunit;

namespace QuadaFen.Tests
{
    public class SignInTests
    {
        [Fact]
        public void FirstStartConsentSignInAndPinReachHome()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(new[] { "show" }.Concat(Phone.FirstStart()).ToArray());
                Assert.Contains("== FirstTimePage", screens.After("show"));
                Assert.Contains("Button LoginButton: Sign In (disabled)", screens.After("show"));
                Assert.Contains("login.htm", screens.After("tap LoginButton"));
                Assert.Contains("PINInputPage", screens.After("web cwsUID=demo.dealer password=Dealer#2024"));
                Assert.Contains("== IndexPage", screens.Last);
                Assert.Contains("East China Machinery Co., Ltd.", screens.Last);
            }
        }

        [Fact]
        public void FirstStartLinksOpenTermsOfUseAndPrivacyNotice()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run("tap Terms of Use", "back", "tap Privacy Notice");
                Assert.Contains("== TermsOfUsePage", screens.After("tap Terms of Use"));
                Assert.Contains("/TermsOfUse.html", screens.After("tap Terms of Use"));
                Assert.Contains("== FirstTimePage", screens.After("back"));
                Assert.Contains("== LegalNoticePage", screens.After("tap Privacy Notice"));
                Assert.Contains("/PrivacyNotice.html", screens.After("tap Privacy Notice"));
            }
        }

        /// <summary>
        /// A user who has not logged in to the app before: right after the consent screen the
        /// portal is told silently; on a later start the privacy popup asks, Agree tells the
        /// portal, Reject closes the app.
        /// </summary>
        [Fact]
        public void PrivacyPopupOnFirstHomeVisitAgreeOrReject()
        {
            using (var phone = new Phone())
            {
                SetHaveLoggedApp(phone, false);
                var screens = phone.Run(Phone.FirstStart().Append("wait 500").ToArray());
                Assert.DoesNotContain("PopupPrivacyNotice", screens.Last);
                Assert.True(HaveLoggedApp(phone));

                SetHaveLoggedApp(phone, false);
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "wait 500", "tap I agree" }).ToArray());
                Assert.Contains("-- popup PopupPrivacyNotice", screens.After("wait 500"));
                Assert.Contains("Button: Reject and Quit", screens.After("wait 500"));
                Assert.DoesNotContain("PopupPrivacyNotice", screens.After("tap I agree"));
                Assert.True(HaveLoggedApp(phone));

                SetHaveLoggedApp(phone, false);
                screens = phone.Run(Phone.EnterPin().Concat(new[] { "wait 500", "tap Reject and Quit" }).ToArray());
                Assert.Contains("[phone] the app closed itself", screens.After("tap Reject and Quit"));
                Assert.False(HaveLoggedApp(phone));
            }
        }

        /// <summary>
        /// A restart asks for the PIN; a wrong one is refused with a message, the fifth wrong
        /// try signs in again (the same user, without the form while the portal's session
        /// lasts) and asks for a new PIN, which must not be weak; Forgot PIN does the same.
        /// </summary>
        [Fact]
        public void RestartAsksForPinWrongPinsThenSignInAgainForANewPin()
        {
            using (var phone = new Phone())
            {
                phone.Run(Phone.FirstStart());
                // Each check reads the last command of its kind: 8 ends the wrong PIN, 3 the one
                // with a repeated digit, 7 the ascending one; no later PIN has these digits.
                var wrongTries = Enumerable.Range(0, 4).SelectMany(_ => Phone.EnterPin("2468").Append("tap Confirm"));
                var screens = phone.Run(new[] { "show" }.Concat(wrongTries).Concat(Phone.EnterPin("2468"))
                    .Concat(Phone.EnterPin("5513")).Append("tap Confirm")
                    .Concat(Phone.EnterPin("4567")).Append("tap Confirm")
                    .Concat(Phone.EnterPin("1590")).ToArray());
                Assert.Contains("Label IsVerifyPinLabel: Enter PIN", screens.After("show"));
                Assert.Contains("Label MessageLabel: Wrong PIN", screens.All);
                Assert.Contains("Label IsSetPinLabel: Login PIN", screens.After("tap 8"));
                Assert.DoesNotContain("Wrong PIN", screens.After("tap 8"));
                Assert.Contains("Label MessageLabel: Please set PIN", screens.After("tap 3"));
                Assert.Contains("Label MessageLabel: Please set PIN", screens.After("tap 7"));
                Assert.Contains("== IndexPage", screens.Last);
                Assert.DoesNotContain("PINInputPage", screens.Last);
                Assert.Contains("Wang Lei", screens.Last);

                screens = phone.Run(new[] { "tap Forgot PIN" }.Concat(Phone.EnterPin("1590")).ToArray());
                Assert.Contains("Label IsSetPinLabel: Login PIN", screens.After("tap Forgot PIN"));
                Assert.Contains("Wang Lei", screens.After("tap Forgot PIN"));
                Assert.DoesNotContain("PINInputPage", screens.Last);
            }
        }

        /// <summary>
        /// A short sleep keeps the app open; after "1 Second Show PIN" (the About page's hidden
        /// debug menu) a sleep longer than that asks for the PIN on resume.
        /// </summary>
        [Fact]
        public void SleepLongerThanThePinTimeAsksForThePin()
        {
            using (var phone = new Phone())
            {
                var screens = phone.Run(Phone.FirstStart()
                    .Concat(new[] { "sleep 1", "resume", "wait 300", "tap Setting", "show", "tap About" })
                    .Concat(Enumerable.Repeat("tap global_semlogo", 7))
                    .Concat(new[] { "tap 1 Second Show PIN", "sleep 2", "resume" })
                    .Concat(Phone.EnterPin()).ToArray());
                Assert.DoesNotContain("PINInputPage", screens.After("wait 300"));
                Assert.Contains("Label IsVerifyPinLabel: Enter PIN", screens.After("resume"));
                Assert.Contains("== VersionPage", screens.Last);
                Assert.DoesNotContain("PINInputPage", screens.Last);
            }
        }

        /// <summary>
        /// An end customer without a phone lands on the first-login page (at sign-in and at a
        /// restart); a wrong code is refused, the right one commits the profile and goes Home.
        /// </summary>
        [Fact]
        public void EndCustomerCompletesFirstLoginWithVerifyCode()
        {
            using (var phone = new Phone())
            {
                var fill = new[] { "type Entry Acme Ltd", "pick ProvincePicker 2", "pick CityPicker 1", "pick CountiesPicker 0", "type EntryPhone 13711112222" };
                var screens = phone.Run(Phone.FirstStart(Phone.Customer, Phone.CustomerPassword)
                    .Append("show").Concat(fill).Concat(new[] { "tap VerificationCodeButton", "tap Return" }).ToArray());
                Assert.Contains("== MainECFirstLoginPage", screens.After("show"));
                Assert.Contains("Button VerificationCodeButton: Send Code (disabled)", screens.After("show"));
                Assert.Contains("Label MessageLabel: Send Code", screens.After("tap VerificationCodeButton"));
                string code;
                lock (phone.Store)
                    code = phone.Store.Sent.Last().Split(' ').Last();

                screens = phone.Run(Phone.EnterPin().Append("show").Concat(fill)
                    .Concat(new[] { "type CodeEntry 000000", "tap LoginOut", "type CodeEntry " + code, "tap Confirm", "tap Close" }).ToArray());
                Assert.Contains("== MainECFirstLoginPage", screens.After("show"));
                Assert.Contains("== MainECFirstLoginPage", screens.After("tap LoginOut"));
                Assert.DoesNotContain("popup", screens.After("tap LoginOut"));
                Assert.Contains("Label MessageLabel: Validation successful", screens.After("tap Confirm"));
                Assert.Contains("== IndexPage", screens.After("tap Close"));
                lock (phone.Store)
                {
                    var user = phone.Store.UserByLogin(Phone.Customer);
                    Assert.Equal("13711112222", user.Mobile);
                    Assert.Equal("Acme Ltd", user.CustomerBelonged);
                    Assert.Equal(("CN", "320000", "320500", "320505"), (user.NationCode, user.ProvinceId, user.CityId, user.CountyId));
                }
            }
        }

        static void SetHaveLoggedApp(Phone phone, bool value)
        {
            lock (phone.Store)
                phone.Store.UserByLogin(Phone.Dealer).HaveLoggedApp = value;
        }

        static bool HaveLoggedApp(Phone phone)
        {
            lock (phone.Store)
                return phone.Store.UserByLogin(Phone.Dealer).HaveLoggedApp;
        }
    }
}
