/*
 * Holds the app's fixed settings in one static class: the active environment, host names for each
 * environment, login, logout and SSO page addresses, API and embedded web page base addresses,
 * support contacts, timeouts and retry limits, test credentials and storage key names. Values
 * declared const are copied into each caller when it is compiled, so changing one means rebuilding
 * every project that uses it. Static readonly and plain static values are read at run time, and
 * the plain static ones (PINExpiredSeconds, LocalUrl) can also be reassigned while the app runs.
 */
using Xamarin.Essentials;

namespace QuadaFen.Consts
{
	public static class Config
	{
        /// <summary>
        /// Because this is const, the environment is fixed at build time and cannot be switched at
        /// run time.
        /// </summary>
        public const DCPEnv EnvUsing = DCPEnv.Prod;

        /// <summary>
        /// This is neither const nor readonly, so any code can change it at run time; 1200 seconds
        /// is 20 minutes.
        /// </summary>
        public static int PINExpiredSeconds = 1200;
        /// <summary>
        /// These const flags let the compiler settle any branch that tests them.
        /// </summary>
        public const bool IsLoginSkpped = false;
        public const bool IsAppUpdateIgnored = false;
        public const bool IsB2CLogin = false;
        public const bool IsPrefix = false;
        /// <summary>
        /// This is left as null, so code that compares against it must handle a missing value.
        /// </summary>
        public const string AppVersion = null;       // latest app version
        public const string ReleaseAppVersion = "4.0.0";

        public static readonly string LoginUrl = "https://www.portal.example/ecapi/login/index";
        public const string HostProd = "www.portal.example"; // prod
        public const string HostQa = "qa.portal.example"; // qa
        public const string HostDev = "dev.portal.example"; // dev

        public static readonly string AppModelLight = "light";
        public static readonly string AppModelDark = "dark";

        public const string SSOHostProd = "sso.example";
        public const string SSOHostQa = "sso-qa.example";
        public const string SSOHostDev = "sso-qa.example";

        public const string SupportPhone = "4000000000"; // customer care phone
        public const string SupportEmail = "service@support.example"; // customer mail

        public const int TokenAheadExpiredMintues = 1;                   // refresh token before auth token 1 minute to expire
        public const int RefreshTokenAheadExpiredHours = 1;              // refresh refreshToken before auth refreshToken 1 hours to expire

        public const int PINMaxWrongAttempt = 5;                           // pin max wrong attempt
        public const int NetworkTimeoutMs = 10000;                       // http request timeout to 10seconds
        public const int UpdatePermissionIntervalSeconds = 120;           // app update permission check interval
        public const int GeoLocationTimeoutSeconds = 15;                  // GeoLocation get timeout to 15seconds
        public const int ClickIntervalMs = 500;                          // click interval 500 milliseconds

        public static readonly string LogoutUrl = "https://www.portal.example/Oauth_Redirect_ECApp/Logout";
        public static readonly string CallbackUrl = "https://www.portal.example/oauth_redirect_ecapp/callback";
        public static readonly string LogoutHtml = "https://sso.example/CwsLogin/cws/logout.htm";
        public static readonly string LoginHtml = "https://sso.example/CwsLogin/cws/login.htm";
        public static readonly string ProcessHtml = "https://sso.example/CwsLogin/cws/processlogin.htm";

        public static readonly string LearnmoreUrl = "https://www.vendor.example/";

        public static string LocalUrl = "https://www.portal.example/service/static/";
        public static readonly string BaseUrl = "https://www.portal.example/ecapi/api";
        public static readonly string BaseH5Url = "https://www.portal.example/ecservice/#";
        public static readonly string BaseH5ChartUrl = "https://www.portal.example/ecservice/#";
        /// <summary>
        /// The {loginName} part is literal text in this value and has to be replaced before the
        /// query is used.
        /// </summary>
        public static readonly string H5LoadingQuery = "/?clientId={loginName}&secret=<H5_SECRET>/";

        public const int HoursPerDay = 24;


        /// <summary>
        /// This matches Android API level 29, which is version Q.
        /// </summary>
        public const int BuildVersionCodesQ = 29;

        public const string Host = "www.portal.example";

        public const string SSOHost = "sso.example";

        public const string TestCWSID = "EC_TESTUSER_B";

        private const string UnitTestClientIdDev = "TEST_ORDER_USER";
        private const string UnitTestClientIdQa = "EC_TESTUSER_A";
        private const string UnitTestSecretdev = "<UNIT_TEST_SECRET>";
        private const string UnitTestSecretqa = "<UNIT_TEST_SECRET>";

        /// <summary>
        /// This is the same client id as the private QA test value above.
        /// </summary>
        public const string UnitTestClientId = "EC_TESTUSER_A";
        public const string UnitTestSecret = "<UNIT_TEST_SECRET>";

        public const int EndFlag = 10;

        /// <summary>
        /// These key names are plain strings, so any code that stores or reads them must use
        /// exactly these spellings.
        /// </summary>
        public const string AuthRefreshTokenKeyName = "Abp.AuthRefreshToken";

        public const string KeyDomain = "www.portal.example";

        public const string KeyPath = "/ecservice/";

        public const string KeySecure = "No";

        public const int Expires = 31536000; //一年 365天 31536000秒

        public const string AuthToken = "Abp.AuthToken";

        public const string LocalizationCultureName = "Abp.Localization.CultureName";

        public const string EncAuthToken = "enc_auth_token";

        public const string EShopUrl = "https://eshop.example/wscshop/showcase/homepage?kdt_id=000000000";
    }
}
