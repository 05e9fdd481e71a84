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
    }
}
