/*
 * Keeps the signed-in user's profile as one in-memory CallBackinfo held by a lazily created
 * singleton, and mirrors it field by field into Xamarin.Essentials Preferences. LoadProfile reads
 * the stored keys back, SaveProfile writes them, and Login replaces the profile and clears the
 * stored keys; each of these points ApiHelper at the profile's redirect address when one is set.
 * UpdateUserProfile pulls the user and dealer record from the API, merges changed names and
 * permission flags into the profile and saves it, while UpdatePermissionsAsync wraps that with an
 * app version check and UI messages. Logout and LogoutKeepUser tear the account down through
 * ResetAccount, which clears the profile, PIN, push registration, popups and caches.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Api.Dto;
using QuadaFen.Util;
using QuadaFen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Services
{
    public class AuthService
    {
        private static AuthService instance = null;

        /// <summary>
        /// Alias last sent to the push service in this process, already with spaces, hyphens and
        /// question marks turned into underscores; null when none was set or after
        /// LogOutPushNotification.
        /// </summary>
        private string currentAlias;
        /// <summary>
        /// Single-slot semaphore shared by all callers of UpdatePermissionsAsync; it is taken
        /// without waiting, so an overlapping call returns at once instead of queueing.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreUserInfo = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The in-memory profile that the properties and methods here read; it is replaced whole by
        /// Login, LoadProfile, ResetProfile and LoginForTest, and changed in place by
        /// UpdateUserProfile.
        /// </summary>
        private CallBackinfo _callBackinfo;
        /// <summary>
        /// Filled in by UpdatePermissionsAsync when the version check reports an update; until then
        /// these stay empty and false.
        /// </summary>
        public string AppUpdateVersion;
        public string AppUpdateUrl;
        public Boolean IsAppUpdateAvailable;

        /// <summary>
        /// Private, so the only instance comes from I; it starts with an empty profile until
        /// LoadProfile or Login replaces it.
        /// </summary>
        AuthService()
        {
            _callBackinfo = new CallBackinfo();
            AppUpdateVersion = "";
            AppUpdateUrl = "";
            IsAppUpdateAvailable = false;
        }

        public static AuthService I
        {
            get
            {
                // No locking here: the instance is created on the first get that sees null.
                if (instance == null)
                {
                    instance = new AuthService();
                }

                return instance;
            }
        }

        /// <summary>
        /// Rebuilds the profile from stored preferences, falling back to empty strings, false
        /// flags, a 4200-minute token lifetime, a one-day refresh lifetime and DateTime(0)
        /// timestamps for keys never written. Returns true only when a non-empty CWSID was stored.
        /// </summary>
        public bool LoadProfile()
        {
            Logger.o.Info("AuthService LoadProfile");

            // Key names must match those used in SaveProfile and Login exactly; the menu flag
            // lives under "EquipmentlMenu" and the phone number under "Mobile".
            _callBackinfo = new CallBackinfo
            {
                UserLoginName = Preferences.Get("UserLoginName", ""),
                CWSID = Preferences.Get("CWSID", ""),
                Token = Preferences.Get("Token", ""),
                RefreshToken = Preferences.Get("RefreshToken", ""),
                RedirectURL = Preferences.Get("RedirectURL", ""),
                TokenExpiration = Preferences.Get("TokenExpiration", 4200),
                RefreshTokenExpiration = Preferences.Get("RefreshTokenExpiration", 1),
                LastTokenTime = Preferences.Get("LastTokenTime", new DateTime(0)),
                LastRefreshTokenTime = Preferences.Get("LastRefreshTokenTime", new DateTime(0)),
                EquipmentMenu = Preferences.Get("EquipmentlMenu", false),
                EquipmentBind = Preferences.Get("EquipmentBind", false),
                EquipmentBindRequestList = Preferences.Get("EquipmentBindRequestList", false),
                EquipmentManage = Preferences.Get("EquipmentManage", false),
                EquipmentEdit = Preferences.Get("EquipmentEdit", false),
                EquipmentUnbind = Preferences.Get("EquipmentUnbind", false),
                MenuEBook = Preferences.Get("MenuEBook", false),
                MenuMachineEBook = Preferences.Get("MenuMachineEBook", false),
                MenuPartsEBook = Preferences.Get("MenuPartsEBook", false),
                MenuPeriodParts = Preferences.Get("MenuPeriodParts", false),
                MenuServiceManual = Preferences.Get("MenuServiceManual", false),
                EbookPDFDownLoad = Preferences.Get("EbookPDFDownLoad", false),
                MenuServiceManualSearch = Preferences.Get("MenuServiceManualSearch", false),
                UserName_EN = Preferences.Get("UserName_EN", ""),
                UserName_CN = Preferences.Get("UserName_CN", ""),
                DealerName_CN = Preferences.Get("DealerName_CN", ""),
                DealerName_EN = Preferences.Get("DealerName_EN", ""),
                PhoneNumber = Preferences.Get("Mobile", ""),
                Email = Preferences.Get("Email", ""),
                UserType = Preferences.Get("UserType", ""),
                IsCNUser = Preferences.Get("IsCNUser", false),
                HaveLoggedApp = Preferences.Get("HaveLoggedApp", false)
            };               


            // With a redirect set, API calls go to "<RedirectURL>/api"; without one, ApiHelper
            // keeps whatever base URL it already had.
            if (!String.IsNullOrEmpty(_callBackinfo.RedirectURL))
            {
                ApiHelper.CurrentBaseUrl = _callBackinfo.RedirectURL + "/api";
                Logger.o.Info("RediectUrl= " + ApiHelper.CurrentBaseUrl);
            }

            return !String.IsNullOrEmpty(_callBackinfo.CWSID);
        }

        /// <summary>
        /// Writes the profile fields to preferences under the same keys LoadProfile reads, so a
        /// later LoadProfile restores these values.
        /// </summary>
        public void SaveProfile()
        {
            Logger.o.Info("AuthService SaveProfile");

            Preferences.Set("UserLoginName", _callBackinfo.UserLoginName);
            Preferences.Set("CWSID", _callBackinfo.CWSID);
            Preferences.Set("Token", _callBackinfo.Token);
            Preferences.Set("RefreshToken", _callBackinfo.RefreshToken);
            Preferences.Set("RedirectURL", _callBackinfo.RedirectURL);
            Preferences.Set("TokenExpiration", _callBackinfo.TokenExpiration);
            Preferences.Set("RefreshTokenExpiration", _callBackinfo.RefreshTokenExpiration);
            Preferences.Set("LastTokenTime", _callBackinfo.LastTokenTime);
            Preferences.Set("LastRefreshTokenTime", _callBackinfo.LastRefreshTokenTime);

            Preferences.Set("EquipmentlMenu", _callBackinfo.EquipmentMenu);
            Preferences.Set("EquipmentBind", _callBackinfo.EquipmentBind);
            Preferences.Set("EquipmentBindRequestList", _callBackinfo.EquipmentBindRequestList);
            Preferences.Set("EquipmentManage", _callBackinfo.EquipmentManage);
            Preferences.Set("EquipmentEdit", _callBackinfo.EquipmentEdit);
            Preferences.Set("EquipmentUnbind", _callBackinfo.EquipmentUnbind);
            Preferences.Set("MenuEBook", _callBackinfo.MenuEBook);
            Preferences.Set("MenuServiceManual", _callBackinfo.MenuServiceManual);
            Preferences.Set("MenuMachineEBook", _callBackinfo.MenuMachineEBook);
            Preferences.Set("MenuPartsEBook", _callBackinfo.MenuPartsEBook);
            Preferences.Set("MenuPeriodParts", _callBackinfo.MenuPeriodParts);
            Preferences.Set("EbookPDFDownLoad", _callBackinfo.EbookPDFDownLoad);
            Preferences.Set("MenuServiceManualSearch", _callBackinfo.MenuServiceManualSearch);
            Preferences.Set("UserName_EN", _callBackinfo.UserName_EN);
            Preferences.Set("UserName_CN", _callBackinfo.UserName_CN);
            Preferences.Set("DealerName_CN", _callBackinfo.DealerName_CN);
            Preferences.Set("DealerName_EN", _callBackinfo.DealerName_EN);
            Preferences.Set("Mobile", _callBackinfo.PhoneNumber);
            Preferences.Set("Email", _callBackinfo.Email);
            Preferences.Set("UserType", _callBackinfo.UserType);
            Preferences.Set("IsCNUser", _callBackinfo.IsCNUser);
            Preferences.Set("HaveLoggedApp", _callBackinfo.HaveLoggedApp);

            // Re-applies the redirect base URL; an empty redirect, as after ResetProfile, leaves
            // the current base URL untouched.
            if (!String.IsNullOrEmpty(_callBackinfo.RedirectURL))
            {
                ApiHelper.CurrentBaseUrl = _callBackinfo.RedirectURL + "/api";
                Logger.o.Info("RediectUrl= " + ApiHelper.CurrentBaseUrl);
            }
        }

        /// <summary>
        /// Takes the profile handed over by the sign-in flow, drops the stored keys including
        /// "H5Login", and registers the user with the push service. The new profile is held only in
        /// memory here; it reaches preferences when SaveProfile runs.
        /// </summary>
        public void Login(CallBackinfo callBackinfo)
        {
            Logger.o.Info("AuthService Login");

            _callBackinfo = callBackinfo;

            // With these keys gone, a restart before the next SaveProfile loads defaults, and
            // LoadProfile then returns false because CWSID is empty.
            Preferences.Remove("UserLoginName");
            Preferences.Remove("CWSID");
            Preferences.Remove("Token");
            Preferences.Remove("RefreshToken");
            Preferences.Remove("RedirectURL");
            Preferences.Remove("TokenExpiration");
            Preferences.Remove("RefreshTokenExpiration");
            Preferences.Remove("LastTokenTime");
            Preferences.Remove("LastRefreshTokenTime");

            Preferences.Remove("EquipmentlMenu");
            Preferences.Remove("EquipmentBind");
            Preferences.Remove("EquipmentBindRequestList");
            Preferences.Remove("EquipmentEdit");
            Preferences.Remove("EquipmentManage");
            Preferences.Remove("EquipmentUnbind");
            Preferences.Remove("MenuEBook");
            Preferences.Remove("MenuServiceManual");
            Preferences.Remove("MenuMachineEBook");
            Preferences.Remove("MenuPartsEBook");
            Preferences.Remove("MenuPeriodParts");
            Preferences.Remove("EbookPDFDownLoad");
            Preferences.Remove("MenuServiceManualSearch");

            Preferences.Remove("UserName_EN");
            Preferences.Remove("UserName_CN");
            Preferences.Remove("DealerName_CN");
            Preferences.Remove("DealerName_EN");
            Preferences.Remove("Mobile");
            Preferences.Remove("Email");
            Preferences.Remove("UserType");
            Preferences.Remove("IsCNUser");
            Preferences.Remove("HaveLoggedApp");
            Preferences.Remove("H5Login");

            // When the new profile carries a redirect, the API is reached through it, as in
            // LoadProfile and SaveProfile.
            if (!String.IsNullOrEmpty(_callBackinfo.RedirectURL))
            {
                ApiHelper.CurrentBaseUrl = _callBackinfo.RedirectURL + "/api";
                Logger.o.Info("RediectUrl= " + ApiHelper.CurrentBaseUrl);
            }           
           
            // UserLoginName must not be null here; an empty name skips push registration entirely.
            if (callBackinfo.UserLoginName.Length > 0)
            {
                // The alias is the login name with a "P_" prefix.
                string userAlias = "P_" + callBackinfo.UserLoginName;
                Logger.o.Info("Push: SetAlias " + userAlias);
                // Alias and tags are sent again only when this alias differs from the one already
                // registered in this process.
                if (currentAlias == null || currentAlias != userAlias)
                {
                    // Example: login name "ab-c d" gives "P_ab-c d" and then "P_ab_c_d", which is
                    // what is sent and remembered in currentAlias.
                    userAlias = userAlias.Replace(" ", "_").Replace("-", "_").Replace("?", "_");
                    JiguangPush.JPush.Service.SetAlias(userAlias);
                    currentAlias = userAlias;
                    string lang = Utility.GetLanguageTag();
                    Logger.o.Info("LanguageTag:" + lang);
                    // Two tags are set: the user's type and the language tag reported by Utility.
                    string[] tags = { callBackinfo.UserType, lang };
                    JiguangPush.JPush.Service.SetTags(tags);
                    JiguangPush.JPush.Service.ClearAppIconBadge();
                    Logger.o.Info("Push: GetRegistrationID " + JiguangPush.JPush.Service.GetRegistrationID());
                }
            }
        }

        /// <summary>
        /// Replaces the profile with a fresh empty one and writes it out, overwriting every key
        /// SaveProfile covers; ResetAccount calls this first.
        /// </summary>
        void ResetProfile()
        {
            Logger.o.Info("AuthService ResetProfile");

            _callBackinfo = new CallBackinfo();
            SaveProfile();
        }

        /// <summary>
        /// Refreshes the profile from the API, then checks for an app update, announcing each
        /// result through MessagingCenter so listeners can redraw.
        /// </summary>
        public static async Task UpdatePermissionsAsync()
        {
            Logger.o.Info("AuthService UpdatePermissionsAsync");

            // Wait(0) takes the slot only if it is free; a second call while one is running
            // returns without doing anything.
            if (!semaphoreUserInfo.Wait(0))
            {
                return;
            }
            try
            {
                // UserChanged is sent only when UpdateUserProfile reports changed fields; a failed
                // fetch returns false and sends nothing.
                var hasChanges = await UpdateUserProfile();
                if (hasChanges)
                {
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "UserChanged", hasChanges);// to refresh sidemenu
                }
                // The version check runs after the profile refresh, including when that refresh
                // failed or found no changes.
                var versionInfo = await Utility.GetAppVersion();
                if (Utility.CheckUpdate(versionInfo))
                {
                    // These are set on the singleton and stay set for the process; nothing here
                    // clears them when a later check finds no update.
                    AuthService.I.AppUpdateVersion = versionInfo?.VersionNo;
                    AuthService.I.AppUpdateUrl = versionInfo?.AppUrl;
                    AuthService.I.IsAppUpdateAvailable = true;
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "AppVersionUpdated");// to refresh sidemenu
                }
            }
            finally
            {
                // Released in finally so an exception in either step does not leave the slot taken
                // and make every later call return early.
                semaphoreUserInfo.Release();
            }
        }

        public CallBackinfo UserProfile => _callBackinfo;

        /// <summary>
        /// Logged in means a non-empty login name, whether or not the token is still valid.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return !String.IsNullOrEmpty(_callBackinfo.UserLoginName);
            }
        }

        /// <summary>
        /// TokenExpiration is in minutes and the token counts as expired one minute early. Example:
        /// a token obtained at 10:00 with TokenExpiration 60 reads as valid until 10:59 and expired
        /// from then on. A LastTokenTime of DateTime(0), the default when none was stored, always
        /// reads as expired.
        /// </summary>
        public bool IsTokenExpired
        {
            get
            {
                if (!_callBackinfo.LastTokenTime.Equals(new System.DateTime(0)))
                {
                    if (_callBackinfo.LastTokenTime.AddMinutes(_callBackinfo.TokenExpiration - 1) > DateTime.Now) //expiration setting have refresh time, one min ahead
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// RefreshTokenExpiration is in days, turned into hours less one. Example: a refresh token
        /// obtained at 08:00 with RefreshTokenExpiration 1 reads as valid until 07:00 the next day,
        /// and expired after that.
        /// </summary>
        public bool IsRefreshTokenExpired
        {
            get
            {
                if (!_callBackinfo.LastTokenTime.Equals(new System.DateTime(0)))
                {

                    if (_callBackinfo.LastRefreshTokenTime.AddHours(_callBackinfo.RefreshTokenExpiration * 24 - 1) > DateTime.Now) //expiration setting have refresh time, one hour ahead
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Removes alias and tags only when this process set an alias; currentAlias is null after a
        /// restart until Login runs, so those calls are skipped then.
        /// </summary>
        public void LogOutPushNotification()
        {
            Logger.o.Info("AuthService LogOutPushNotification");

            if (currentAlias != null)
            {
                JiguangPush.JPush.Service.DeleteAlias();
                JiguangPush.JPush.Service.CleanTags();
                currentAlias = null;
            }
        }

        /// <summary>
        /// return if same user is logged in
        ///  it will only logout when user is not selecting the same user id to login
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LogoutKeepUser(string sucessPage, bool shouldNotLogout = true)
        {
            Logger.o.Info("AuthService OnLogoutKeepUser");

            // Captured before the page opens, because signing in as someone else resets the
            // profile inside the callback.
            string oldUsername = UserProfile.UserLoginName;
            // A null CWSID ends here with false and no login page.
            if (UserProfile.CWSID == null)
            {
                return false;
            }

            bool isSameUser = false;
            // The callback compares case-insensitively: "Abc" against stored "ABC" counts as the
            // same user, answers GoBack and leaves the account untouched; any other name resets
            // the account before answering GoNext.
            var loginPage = new LoginPage(sucessPage, shouldNotLogout, async (Username)
                =>
            {
                if (oldUsername.Equals(Username, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    isSameUser = true;
                    return LoginPage.LoginAction.GoBack;
                }
                else
                {
                    Logger.o.Info("user selected using new login id");
                    await ResetAccount();
                    return LoginPage.LoginAction.GoNext;
                }
            });

            await Shell.Current.Navigation.PushModalAsync(loginPage);
            // Returns only once the login page reports it is done, so isSameUser is whatever the
            // callback set, or false if it never ran.
            await loginPage.WaitForComplete();
            return isSameUser;
        }

        /// <summary>
        /// save profile reset account's login info, remove pin, fcm settiing, and clear all cache
        /// </summary>
        /// <returns></returns>
        private async Task ResetAccount()
        {
            Logger.o.Info("AuthService ResetAccount");

            // The empty profile is saved first, so it stays cleared even if a later step throws.
            ResetProfile();// clean login status

            await PINService.ResetPIN();// remove pin

            LogOutPushNotification();// clear fcm

            try
            {
                // Popups are closed only when some are open, and any error from closing them is
                // logged and not rethrown, so the remaining resets still run.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();// pop up pages
                }
            }
            catch (Exception e)
            {
                Logger.o.Info(e);//temporary ignore
            }
            await JiguangEventsHandler.I.Reset();

            await Utility.GetServiceMemberDataStore().ResetCache();// reset data cache
        }

        /// <summary>
        /// Marks the first-login view model for refresh, clears the account, then opens the login
        /// page modally with "//IndexPage" as its target and no callback; unlike LogoutKeepUser it
        /// does not wait for that page.
        /// </summary>
        public async Task Logout()
        {
            Logger.o.Info("AuthService OnLogout");
            Utility.SetNeedRefreshFirstLoginViewModel(true);
            await ResetAccount();
            await Shell.Current.Navigation.PushModalAsync(new LoginPage("//IndexPage", false, null));
        }

        /// <summary>
        /// Signs in as a fixed demo profile using a token fetched from ApiHelper, without a login
        /// page. The profile is set in memory only, neither saved to preferences nor registered
        /// with the push service.
        /// </summary>
        public static  async Task LoginForTest()
        {
            Logger.o.Info("AuthService LoginForTest");
            var newToken = await Api.ApiHelper.GetTokenFromApiAsync(true, null);

            // Both timestamps are now, so expiry follows the fetched lifetimes; when the fetch
            // returned null both lifetimes are 0 and IsTokenExpired reads true at once.
            CallBackinfo newCallBackinfo = new CallBackinfo()
            {
                CWSID = "EC_sampleid",
                UserLoginName = "EC_DEMOUSER",
                UserType = "EndCustomer1",
                Token = newToken?.result?.accessToken,
                RefreshToken = newToken?.result?.refreshToken,
                TokenExpiration = newToken != null ? int.Parse(newToken?.result?.tokenExpiration) : 0,
                RefreshTokenExpiration = newToken != null ? int.Parse(newToken?.result?.refreshTokenExpiration) : 0,
                LastTokenTime = DateTime.Now,
                LastRefreshTokenTime = DateTime.Now,
                RedirectURL = string.Empty,
            };

            I._callBackinfo = newCallBackinfo;


            if (!String.IsNullOrEmpty(newCallBackinfo.RedirectURL))
            {
                ApiHelper.CurrentBaseUrl = newCallBackinfo.RedirectURL + "/api";
            }
        }


        /// <summary>
        /// Acceptance is read from whether the key exists in preferences, not from the stored
        /// value.
        /// </summary>
        static public bool IsPolicyAccept
        {
            get => Preferences.ContainsKey("CookiePolicyFlag");
            set => Preferences.Set("CookiePolicyFlag", value);
        }

        /// <summary>
        /// Kept under its own key, separate from IsPolicyAccept, and read the same way.
        /// </summary>
        static public bool IsNewPolicyAccept
        {
            get => Preferences.ContainsKey("NewCookiePolicyFlag");
            set => Preferences.Set("NewCookiePolicyFlag", value);
        }

        /// <summary>
        /// get user's profile from API and update user's name, dealer's name, user's permission etc in preference store
        /// </summary>
        /// <returns>return update success or not</returns>
        public static async Task<bool> UpdateUserProfile()
        {
            Logger.o.Info("AuthService.UpdateUserProfile");
            var hasUpdates = false;
            // A null result leaves the profile as it was and returns false.
            UserDealersDto userDealer = await ApiHelper.GetUserDealerInfoAsync();

            // exit failed refresh user profile
            if (userDealer == null)
            {
                return false;
            }

            // A deactivated account forces a new sign-in and waits for it; the fields are only
            // compared further when the same user signed in again.
            if ("DeActive".Equals(userDealer.Status))
            {
                // If a different user signs in, the account was already reset inside
                // LogoutKeepUser, so false is returned and nothing is merged.
                if (!await I.LogoutKeepUser("//IndexPage", false))
                {
                    return false;
                }
            }

            // Fields are changed in place on the object UserProfile returns, each only when it
            // differs from the API value, and every change sets hasUpdates.
            CallBackinfo confirmCallBackinfo = I.UserProfile;
            if (userDealer.UserLoginName != confirmCallBackinfo.UserLoginName)
            {
                hasUpdates = true;
                confirmCallBackinfo.UserLoginName = userDealer.UserLoginName;
            }
            if (userDealer.UserName_CN != confirmCallBackinfo.UserName_CN)
            {
                hasUpdates = true;
                confirmCallBackinfo.UserName_CN = userDealer.UserName_CN;
            }

            if (userDealer.UserName_EN != confirmCallBackinfo.UserName_EN)
            {
                hasUpdates = true;
                confirmCallBackinfo.UserName_EN = userDealer.UserName_EN;
            }

            if (userDealer.Mobile != confirmCallBackinfo.PhoneNumber)
            {
                hasUpdates = true;
                confirmCallBackinfo.PhoneNumber = userDealer.Mobile;
            }

            if (userDealer.Email != confirmCallBackinfo.Email)
            {
                hasUpdates = true;
                confirmCallBackinfo.Email = userDealer.Email;
            }

            // Dealer names are compared only when the record has a main dealer; otherwise the
            // stored dealer names are kept.
            if (userDealer.MainDealer != null)
            {
                if (userDealer.MainDealer.DealerName_CN != confirmCallBackinfo.DealerName_CN)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.DealerName_CN = userDealer.MainDealer.DealerName_CN;
                }

                if (userDealer.MainDealer.DealerName_EN != confirmCallBackinfo.DealerName_EN)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.DealerName_EN = userDealer.MainDealer.DealerName_EN;
                }
            }

            // Permission flags, HaveLoggedApp and the save all sit inside this check: with no
            // permission list, name fields changed above stay in memory only, and true can still
            // be returned.
            if (userDealer.Permissions != null)
            {
                var hasEquipmentMenu = false;
                var hasEquipmentBind = false;
                var hasEquipmentBindRequestList = false;
                var hasEquipmentEdit = false;
                var hasEquipmentManage = false;
                var hasEquipmentUnbind = false;
                var hasMenuEBook = false;
                var hasMenuServiceManual = false;
                var hasMenuMachineEBook = false;
                var hasMenuPartsEBook = false;
                var hasMenuPeriodParts = false;
                var hasEbookPDFDownLoad = false;
                var hasMenuServiceManualSearch = false;


                // Each flag starts false and turns true only if its name appears, so a permission
                // absent from the list clears the stored flag, and repeated or unknown names
                // change nothing more. Example: ["MenuEBook", "Foo"] sets MenuEBook and clears the
                // other twelve flags.
                foreach (var item in userDealer.Permissions)
                {
                    switch (item)
                    {
                        // The API name "EquipmentlMenu" is matched as spelled and maps to the
                        // EquipmentMenu flag.
                        case "EquipmentlMenu":
                            hasEquipmentMenu = true;
                            break;
                        case "EquipmentBind":
                            hasEquipmentBind = true;
                            break;
                        case "EquipmentBindRequestList":
                            hasEquipmentBindRequestList = true;
                            break;
                        case "EquipmentEdit":
                            hasEquipmentEdit = true;
                            break;
                        case "EquipmentManage":
                            hasEquipmentManage = true;
                            break;
                        case "EquipmentUnbind":
                            hasEquipmentUnbind = true;
                            break;
                        case "MenuEBook":
                            hasMenuEBook = true;
                            break;
                        case "MenuServiceManual":
                            hasMenuServiceManual = true;
                            break;
                        case "MenuMachineEBook":
                            hasMenuMachineEBook = true;
                            break;
                        case "MenuPartsEBook":
                            hasMenuPartsEBook = true;
                            break;
                        case "MenuPeriodParts":
                            hasMenuPeriodParts = true;
                            break;
                        case "EbookPDFDownLoad":
                            hasEbookPDFDownLoad = true;
                            break;
                        case "MenuServiceManualSearch":
                            hasMenuServiceManualSearch = true;
                            break;
                    }


                }

                if (hasEquipmentMenu != confirmCallBackinfo.EquipmentMenu)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentMenu = hasEquipmentMenu;
                }

                if (hasEquipmentBind != confirmCallBackinfo.EquipmentBind)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentBind = hasEquipmentBind;
                }

                if (hasEquipmentBindRequestList != confirmCallBackinfo.EquipmentBindRequestList)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentBindRequestList = hasEquipmentBindRequestList;
                }

                if (hasEquipmentEdit != confirmCallBackinfo.EquipmentEdit)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentEdit = hasEquipmentEdit;
                }

                if (hasEquipmentManage != confirmCallBackinfo.EquipmentManage)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentManage = hasEquipmentManage;
                }

                if (hasEquipmentUnbind != confirmCallBackinfo.EquipmentUnbind)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EquipmentUnbind = hasEquipmentUnbind;
                }

                if (hasMenuEBook != confirmCallBackinfo.MenuEBook)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuEBook = hasMenuEBook;
                }

                if (hasMenuServiceManual != confirmCallBackinfo.MenuServiceManual)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuServiceManual = hasMenuServiceManual;
                }

                if (hasMenuMachineEBook != confirmCallBackinfo.MenuMachineEBook)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuMachineEBook = hasMenuMachineEBook;
                }

                if (hasMenuPartsEBook != confirmCallBackinfo.MenuPartsEBook)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuPartsEBook = hasMenuPartsEBook;
                }

                if (hasMenuPeriodParts != confirmCallBackinfo.MenuPeriodParts)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuPeriodParts = hasMenuPeriodParts;
                }

                if (hasEbookPDFDownLoad != confirmCallBackinfo.EbookPDFDownLoad)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.EbookPDFDownLoad = hasEbookPDFDownLoad;
                }

                if (hasMenuServiceManualSearch != confirmCallBackinfo.MenuServiceManualSearch)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.MenuServiceManualSearch = hasMenuServiceManualSearch;
                }

                if (userDealer.HaveLoggedApp != confirmCallBackinfo.HaveLoggedApp)
                {
                    hasUpdates = true;
                    confirmCallBackinfo.HaveLoggedApp = userDealer.HaveLoggedApp;
                }





                // Saved once after all comparisons, and only when something changed.
                if (hasUpdates) I.SaveProfile();
            }

            return hasUpdates;
        }
    }
}
