/*
 * Static helpers used across the app: building login, logout and web page URLs that carry the
 * current theme and UI language, mapping culture names and status codes to values or display
 * labels, and reading the signed-in user's menu and equipment permissions from AuthService. Other
 * helpers manage the offline flag in Preferences, decide offline or online mode by refreshing the
 * token, compare app version strings, and handle file names, embedded resources and PDF downloads.
 * The only shared state is the static data store fields, a process-lifetime refresh flag and a
 * semaphore that stops TrySetOnlineMode from running twice at once.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using QuadaFen.Api;
using QuadaFen.Api.Dto;
using QuadaFen.Consts;
using QuadaFen.Models;
using QuadaFen.PlatformServices;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Views;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static QuadaFen.Services.ThemeService;

namespace QuadaFen.Util
{
    public static class Utility
    {
        private const string LocationTemplate = "Latitude: {0}, Longitude: {1}, Altitude: {2}";
        /// <summary>
        /// Only InitializeDataStore assigns these fields, and it sets four of the six. While a
        /// field is null, its getter returns a new instance that is not stored back.
        /// </summary>
        private   static EquipmentDataStore equipmentDataStore;
        private static FaultDataStore faultDataStore;
        private static FenceDataStore fenceDataStore;
        private static NoticesDataStore noticesDataStore;
        private static ServiceDepartmentDataStore serviceDepartmentDataStore;
        private static ServiceMemberDataStore serviceMemberDataStore;
        private static SemaphoreSlim offlineSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Held only in memory, so it resets to false whenever the process restarts.
        /// </summary>
        private static bool needRefreshFirstLoginViewModel = false;
        /// <summary>
        /// Taken without waiting in TrySetOnlineMode, so a second concurrent call returns false at
        /// once instead of queuing behind the first.
        /// </summary>
        private static SemaphoreSlim onlineSemaphore = new SemaphoreSlim(1);
        private static SemaphoreSlim uploadSemaphore = new SemaphoreSlim(1);

        public static string GetLoginURL()
        {
            Logger.o.Info("Utility.GetLoginURL");
            string languageTag = CultureInfo.CurrentUICulture.Name;
            string theme;
            string url = Config.LoginUrl;
            // Any mode other than LightMode selects the dark app model.
            if (ThemeService.Mode.LightMode == ThemeService.I.CurrentDisplayMode) {
                theme = Config.AppModelLight;
            } else {
                theme = Config.AppModelDark;
            }

            // For example, with a UI culture of en-US in light mode the result is the login URL
            // followed by "?AppModel=", the light model value and "&lang=en-US".
            return url + "?AppModel=" + theme + "&lang=" + languageTag;
        }

        public static string GetLogoutURL()
        {
            Logger.o.Info("Utility.GetLoginURL");
            string languageTag = CultureInfo.CurrentUICulture.Name;
            string theme;
            string url = Config.LogoutUrl;
            if (ThemeService.Mode.LightMode == ThemeService.I.CurrentDisplayMode) {
                theme = Config.AppModelLight;
            } else {
                theme = Config.AppModelDark;
            }
            return url + "?AppModel=" + theme + "&lang=" + languageTag;
        }
        public static bool GetNeedRefreshFirstLoginViewModel()
        {
            Logger.o.Info("Utility.GetNeedRefreshFirstLoginViewModel");
            return needRefreshFirstLoginViewModel;
        }

        public static void SetNeedRefreshFirstLoginViewModel(bool flag)
        {
            Logger.o.Info("Utility.SetNeedRefreshFirstLoginViewModel");
            needRefreshFirstLoginViewModel = flag;
        }

        public static EquipmentDataStore GetEquipmentDataStore()
        {
            Logger.o.Info("Utility.GetEquipmentDataStore");
            // Returns a fresh, uncached EquipmentDataStore on every call until InitializeDataStore
            // has run.
            return equipmentDataStore ?? new EquipmentDataStore();
        }

        public static FaultDataStore GetFaultDataStore()
        {
            Logger.o.Info("Utility.GetFaultDataStore");

            return faultDataStore ?? new FaultDataStore();
        }

        public static FenceDataStore GetFenceDataStore()
        {
            Logger.o.Info("Utility.GetFaultDataStore");

            return fenceDataStore ?? new FenceDataStore();
        }

        public static NoticesDataStore GetNotificationDataStore()
        {
            Logger.o.Info("Utility.GetNotificationDataStore");
            return noticesDataStore ?? new NoticesDataStore();
        }

        public static ServiceDepartmentDataStore GetServiceDepartmentDataStore()
        {
            return serviceDepartmentDataStore ?? new ServiceDepartmentDataStore();
        }

        public static ServiceMemberDataStore GetServiceMemberDataStore()
        {
            return serviceMemberDataStore ?? new ServiceMemberDataStore();
        }

        public static bool HasEqptBindViewRole()
        {
            // Each role check returns one boolean from the current user profile and does no
            // further checking.
            return AuthService.I.UserProfile.EquipmentMenu;
        }

        public static bool HasEquipmentBindRole()
        {
            return AuthService.I.UserProfile.EquipmentBind;
        }

        public static bool HasEquipmentBindRequestListRole()
        {
            return AuthService.I.UserProfile.EquipmentBindRequestList;
        }

        public static bool HasEquipmentEditRole()
        {
            return AuthService.I.UserProfile.EquipmentEdit;
        }

        public static bool HasEquipmentManageRole()
        {
            return AuthService.I.UserProfile.EquipmentManage;
        }

        public static bool HasEquipmentUnbindRole()
        {
            return AuthService.I.UserProfile.EquipmentUnbind;
        }
        public static bool HasEBookViewRole()
        {
            return AuthService.I.UserProfile.MenuEBook;
        }
        public static bool HasServiceManualViewRole()
        {
            return AuthService.I.UserProfile.MenuServiceManual;
        }

        public static bool HasMenuMachineEBookViewRole()
        {
            return AuthService.I.UserProfile.MenuMachineEBook;
        }
        public static bool HasMenuPartsEBookViewRole()
        {
            return AuthService.I.UserProfile.MenuPartsEBook;
        }
        public static bool HasMenuPeriodPartsViewRole()
        {
            return AuthService.I.UserProfile.MenuPeriodParts;
        }
        public static bool HasEbookPDFDownLoadViewRole()
        {
            return AuthService.I.UserProfile.EbookPDFDownLoad;
        }
        public static bool HasMenuServiceManualSearchViewRole()
        {
            return AuthService.I.UserProfile.MenuServiceManualSearch;
        }
        public static void SetIsOfflineFlag(bool flag)
        {
            Preferences.Set("IsOffline", flag);
        }

        /// <summary>
        /// Returns false when the key has never been written, as well as when it holds false.
        /// </summary>
        public static bool GetIsOfflineFlag() => Preferences.ContainsKey("IsOffline") && Preferences.Get("IsOffline", false);

        public static bool IsNetworkAccessable()
        {
            // Only full Internet access counts; local-only, constrained or unknown access all
            // return false.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and its exceptions do not reach them.
        /// All three Chinese cultures map to "zh-Hans" and every other culture maps to "en".
        /// </summary>
        public static async void InitializeCultureInfo()
        {
            var languageCode = CultureInfo.CurrentUICulture.Name;

            try {
                if (languageCode.Equals("zh-CN") || languageCode.Equals("zh-TW") || languageCode.Equals("zh-HK")) {
                    await ApiHelper.ChangeLanguage("zh-Hans");
                } else {
                    await ApiHelper.ChangeLanguage("en");
                }

                Logger.o.Info("Utility.InitializeCultureInfo: " + languageCode + " ");
                // The culture name is saved only after ChangeLanguage succeeds. IsLanguageChanged
                // compares against this saved value.
                Preferences.Set("Language", languageCode);
            } catch (Exception e) {
                Logger.o.Info("Utility.InitializeCultureInfo: " + languageCode + " " + e.Message);
            }
        }

        public static async Task IsLanguageChanged()
        {
            var currentLanguageCode = CultureInfo.CurrentUICulture.Name;
            var preLanguageCode = Preferences.Get("Language", "");
            // An empty value means no language has been saved yet, for example on a first run, so
            // no logout happens.
            if (!string.IsNullOrEmpty(preLanguageCode)) {
                if (preLanguageCode != currentLanguageCode) {
                    await PopupToast.Display(AppResources.LanguageChangeTips);
                    // The toast is awaited first, so the user sees the message before the logout
                    // starts.
                    await AuthService.I.Logout();
                }
            }
        }

        public static void InitializeDataStore()
        {
            Logger.o.Info("Utility.InitializeDataStore");
            serviceDepartmentDataStore = new ServiceDepartmentDataStore();
            serviceMemberDataStore = new ServiceMemberDataStore();
            noticesDataStore = new NoticesDataStore();
            equipmentDataStore = new EquipmentDataStore();
        }

        public static string GetLanguageTag()
        {
            Logger.o.Info("Utility.GetLanguageTag");
            var strCurrentName = System.Globalization.CultureInfo.CurrentUICulture.Name;
            Logger.o.Info("CurrentUICulture: " + strCurrentName);

            // Only the exact name "zh-CN" yields "zh"; zh-TW, zh-HK and every other culture yield
            // "en". This differs from the mapping in InitializeCultureInfo.
            if ("zh-CN".Equals(strCurrentName)) {
                return "zh";
            } else {
                return "en";
            }
        }

        public static bool IsEN()
        {
            bool isEN = false;
            var strCurrentName = CultureInfo.CurrentUICulture.Name;
            // Exact match only, so en-GB or a bare "en" returns false.
            if ("en-US".Equals(strCurrentName)) {
                isEN = true;
            }

            return isEN;
        }

        public static int[] GetApprovalStatusIdByName(string name)
        {
            switch (name) {
                case "All":
                    return new int[3] { 60, 50, 20 };
                case "Approved":
                    return new int[1] { 60 };
                case "Rejected":
                    return new int[1] { 50 };
                case "Wait For Approval":
                    return new int[1] { 20 };
                default:
                    // An unknown name yields an array with a single element of 0.
                    return new int[1];
            }
        }

        public static string GetEquipmentPageType(string name)
        {
            Logger.o.Info("Utility.GetEquipmentPageType");
            switch (name) {
                case "30":
                    return AppResources.EquipmentAwaiting;
                case "10":
                    return AppResources.EquipmentApproved;
                case "20":
                    return AppResources.EquipmentRejected;
                // Any code other than "10", "20" or "30", including null, falls back to the "All"
                // label.
                default:
                    return AppResources.All;
            }
        }
        /// <summary>
        /// Deletes only the files directly inside srcPath. Subdirectories and their contents are
        /// skipped, and srcPath itself is kept.
        /// </summary>
        public static void DelectDir(string srcPath)
        {
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            foreach (FileSystemInfo i in fileinfo) {
                if (!(i is DirectoryInfo))            //判断是否文件夹
                {
                    File.Delete(i.FullName);      //删除指定文件
                }
            }
        }

        public static string GetNoticeTypeLabel(string name)
        {
            Logger.o.Info("Utility.GetNoticeTypeLabel");
            switch (name) {
                case "All":
                    return AppResources.All;
                case "01":
                    return AppResources.SystemInfo;
                case "03":
                    return AppResources.ProdSupport;
                // Unknown codes, such as "02", give an empty label.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 尝试更新 Token
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> IsOffline()
        {
            Exception exception = null;
            // The refresh's error callback stores the exception in a local variable instead of
            // letting it throw out of this method.
            await ApiHelper.RefreshTokenFromApiAsync(false, e => {
                exception = e;
            });
            // Returns true only for an HTTPException whose StatusCode is 0. Any other error, or a
            // successful refresh, counts as online.
            return exception is HTTPException httpException && httpException.StatusCode == 0;
        }

        public static async Task<bool> TrySetOnlineMode()
        {
            if (!onlineSemaphore.Wait(0)) {
                return false;
            }

            // The semaphore is released on both return paths below so that later calls can get it
            // again.
            if (await IsOffline()) {
                await PopupToast.Display(AppResources.NoNetwork);
                onlineSemaphore.Release();
                return false;
            }

            // The offline flag is cleared only after the token refresh has not reported status
            // code 0.
            SetIsOfflineFlag(false);
            await PopupToast.Display(AppResources.NoOfflineData);
            onlineSemaphore.Release();
            return true;
        }

        //比較App版號是否需要更新
        public static bool CheckUpdate(AppVersionResult appVersion)
        {
            Logger.o.Info("Utility.CheckUpdate");
            if (appVersion == null) {
                return false;
            }
            bool needUpdate = false;
            var appVersionLocal = DependencyService.Get<IVersionService>().GetVersion();
            Logger.o.Info("appVersion:" + appVersion);
            Logger.o.Info("appVersionLocal:" + appVersionLocal);
            string[] version = appVersion.VersionNo.Split('.');
            string[] localVersion = appVersionLocal.Split('.');
            for (int i = 0; i < 4; i++) {
                if (int.Parse(localVersion[i]) < int.Parse(version[i])) {
                    needUpdate = true;
                    break;
                } else if (int.Parse(localVersion[i]) > int.Parse(version[i])) {
                    break;
                }
            }
            return needUpdate;
        }

        public static async Task<AppVersionResult> GetAppVersion()
        {
            Logger.o.Info("Utility.GetAppVersion");
            // The platform code sent to the API is "ECIOS" on iOS and "ECAndroid" on every other
            // platform.
            return await ApiHelper.GetAPPVersionInfo(Device.RuntimePlatform == "iOS" ? "ECIOS" : "ECAndroid");
        }

        public static string ReadResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with the given name, so
            // a suffix shared by two resources fails.
            var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream)) {
                return reader.ReadToEnd();
            }
        }

        public static NameValueCollection GetValueCollection(string url)
        {
            // Parses only the text between the first and second '?'. A URL with no '?' throws
            // IndexOutOfRangeException.
            return System.Web.HttpUtility.ParseQueryString(url.Split('?')[1]);
        }

        public static string GetNewUrl(string url)
        {
            if (url == Config.BaseH5Url + "/") {
                return url;
            }
            var newUrl1 = url.Split('?')[0];

            if (url.Contains('?')) {
                // ParseQueryString returns URL-decoded values, and they are appended below without
                // being encoded again.
                var collection = System.Web.HttpUtility.ParseQueryString(url.Split('?')[1]);
                Logger.o.Info("collection" + collection);
                string newUrl = newUrl1 + "?";
                if (collection.Count >= 1) {
                    int i = 0;
                    foreach (var key in collection.AllKeys) {
                        if (key == "t" || key == "theme") {
                            continue;
                        }
                        if (i == 0) {
                            newUrl = newUrl + key + "=" + collection.Get(key);
                        } else {
                            newUrl = newUrl + "&" + key + "=" + collection.Get(key);
                        }
                        i++;
                    }
                    if (IsAppDarkTheme()) {
                        return newUrl + "&t=" + GetTimeStamp() + "&theme=dark";
                    } else {
                        return newUrl + "&t=" + GetTimeStamp() + "&theme=light";
                    }
                } else {
                    // Reached for a URL that ends with a bare '?', so the parameters follow the
                    // '?' directly with no leading '&'.
                    if (IsAppDarkTheme()) {
                        return newUrl + "t=" + GetTimeStamp() + "&theme=dark";
                    } else {
                        return newUrl + "t=" + GetTimeStamp() + "&theme=light";
                    }
                }
            } else {
                if (IsAppDarkTheme()) {
                    return newUrl1 + "?t=" + GetTimeStamp() + "&theme=dark";
                } else {
                    return newUrl1 + "?t=" + GetTimeStamp() + "&theme=light";
                }
            }
        }

        /// <summary>
        /// Same result as GetNewUrl for the base URL, an empty query and no query. When parameters
        /// are present, it keeps the parsed query itself rather than the filtered one.
        /// </summary>
        public static string GetNewUrlv2(string url)
        {
            if (url == Config.BaseH5Url + "/") {
                return url;
            }
            var newUrl1 = url.Split('?')[0];
            if (url.Contains('?')) {
                var collection = System.Web.HttpUtility.ParseQueryString(url.Split('?')[1]);
                Logger.o.Info("collection" + collection);
                string newUrl = newUrl1 + "?";
                if (collection.Count >= 1) {
                    int i = 0;
                    foreach (var key in collection.AllKeys) {
                        if (key == "t" || key == "theme") {
                            continue;
                        }
                        if (i == 0) {
                            newUrl = newUrl + key + "=" + collection.Get(key);
                        } else {
                            newUrl = newUrl + "&" + key + "=" + collection.Get(key);
                        }
                        i++;
                    }
                    if (IsAppDarkTheme()) {
                        // This branch writes back the parsed collection's string form, which the
                        // loop above does not filter, and then appends the new t and theme.
                        return newUrl1 + "?" + collection + "&t=" + GetTimeStamp() + "&theme=dark";
                    } else {
                        return newUrl1 + "?" + collection + "&t=" + GetTimeStamp() + "&theme=light";
                    }
                } else {
                    if (IsAppDarkTheme()) {
                        return newUrl + "t=" + GetTimeStamp() + "&theme=dark";
                    } else {
                        return newUrl + "t=" + GetTimeStamp() + "&theme=light";
                    }
                }
            } else {
                if (IsAppDarkTheme()) {
                    return newUrl1 + "?t=" + GetTimeStamp() + "&theme=dark";
                } else {
                    return newUrl1 + "?t=" + GetTimeStamp() + "&theme=light";
                }
            }
        }

        public static long GetTimeStamp()
        {
            // Counts seconds since 1970-01-01 in UTC. Convert.ToInt64 rounds the fractional
            // seconds to the nearest whole number instead of cutting them off.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }

        public static string GetFileName(string aFile)
        {
            string lcRtn = "";
            try {
                // Cuts at the last dot, so "a.b.pdf" gives "a.b". A name with no dot, or null,
                // throws, and the catch then returns an empty string.
                lcRtn = aFile.Substring(0, aFile.LastIndexOf("."));
            } catch (Exception e) {
                Logger.o.Info("GetFileName():" + aFile);
                Logger.o.Error(e);
                lcRtn = "";
            }

            return lcRtn;
        }

        public static string GetFileExtensionName(string aFile)
        {
            try {
                // Returns everything from the last dot onward, dot included, so "a.b.pdf" gives
                // ".pdf". With no dot or a null name, the catch returns ".pdf" by default.
                return (aFile.Substring(aFile.LastIndexOf("."), aFile.Length - aFile.LastIndexOf(".")));
            } catch (Exception e) {
                Logger.o.Info("GetFileExtensionName():" + aFile);
                Logger.o.Error(e);
                return ".pdf";
            }
        }

        public static async Task SetTokenAsync(string token)
        {
            await SecureStorage.SetAsync("Token", token);
        }

        public static async Task<PdfDownload> EBookDownload(PdfDownload download)
        {
            Logger.o.Info("Utility.EBookDownload");
            // The response is dynamic, so the result and path members are only resolved at run
            // time and throw if they are missing. The same PdfDownload object is filled in and
            // returned.
            dynamic response = await ApiHelper.EBookDownload(download.MachineModel, download.SerialNumber, download.Type);
            download.Result = response.result;
            download.Path = response.path;
            return download;
        }

        public static async Task<PdfDownload> ServiceManualDownload(PdfDownload download)
        {
            Logger.o.Info("Utility.ServiceManualDownload");
            dynamic response = await ApiHelper.ServiceManualDownload(download.ContentID, download.Language, download.Type);
            download.Result = response.result;
            download.Path = response.path;
            return download;
        }

        public static void RemovePDF(string path)
        {
            // Failures are logged and swallowed, so callers get no sign that the delete failed.
            try {
                if (File.Exists(path)) {
                    File.Delete(path);
                }
            } catch (Exception e) {
                Logger.o.Error(e);
            }
        }

        /// <summary>
        /// Get the final number of characters of the string
        /// </summary>
        /// <param name="str">string</param>
        /// <param name="num">number of words</param>
        /// <returns>The filename string</returns>
        public static string GetLastStr(string str, int num)
        {
            // For example, "abcdef" with num 3 gives "def". A string no longer than num is
            // returned unchanged.
            if (str.Length > num) {
                var start = str.Length - num;
                str = str.Substring(start, num);
            } else {
                return str;
            }

            return str;
        }

        public static bool IsAppDarkTheme()
        {
            if (ThemeService.I.CurrentDisplayMode == Mode.DarkMode) {
                return true;
            } else {
                return false;
            }
        }

        public static bool IsLogin(string url)
        {
            // Both markers must appear somewhere in the URL; their position and values are not
            // checked.
            if (url.Contains("secret=") && url.Contains("clientId=")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies values between properties whose names match without regard to case, and uses the
        /// first match found. M needs a public parameterless constructor. A matched target property
        /// that has no setter, or that cannot take the source value's type, makes SetValue throw.
        /// Target properties with no match keep their default values.
        /// </summary>
        public static M ConvertToModel<T, M>(T obj)
        {
            M model = Activator.CreateInstance<M>();

            PropertyInfo[] pros = typeof(M).GetProperties();
            PropertyInfo[] objPros = typeof(T).GetProperties();

            foreach (PropertyInfo p in pros) {
                foreach (PropertyInfo op in objPros) {
                    if (p.Name.ToLower() == op.Name.ToLower()) {
                        p.SetValue(model, op.GetValue(obj, null), null);
                        break;
                    }
                }
            }

            return model;
        }
    }
}
