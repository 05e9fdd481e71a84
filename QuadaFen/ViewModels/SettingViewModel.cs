/*
 * Backs the settings page: it shows the signed-in user's profile, the current theme label and an
 * app-update banner, and it handles logout and pull-to-refresh. The constructor creates the
 * commands, starts loading the profile without waiting, shows the banner if an update is already
 * known, and subscribes to two MessagingCenter messages that later reload the profile or show the
 * banner. Profile text comes from AuthService.I.UserProfile, with English or Chinese names chosen
 * by Utility.IsEN(). The theme label is set only when the page calls OnAppearing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QuadaFen.Api;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Settings page state: user profile fields, theme label, logout, and the app-update banner.
    /// </summary>
    public class SettingViewModel : BaseViewModel
    {
        public Command LoadItemsCommand { get; }
        /// <summary>
        /// Runs RefreshCommandFunction, which sets IsBusy back to false once permissions have been
        /// refreshed.
        /// </summary>
        public Command RefreshCommand { get; }

        /// <summary>
        /// The profile strings below start empty and are set by UpdateUserInfoAsync each time it
        /// runs.
        /// </summary>
        string userLoginName = string.Empty;
        public string UserLoginName
        {
            get => userLoginName;
            set => SetProperty(ref userLoginName, value);
        }

        string dealer = string.Empty;
        public string Dealer
        {
            get => dealer;
            set => SetProperty(ref dealer, value);
        }
        string userName = string.Empty;
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }
        string email = string.Empty;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }
        string mobile = string.Empty;
        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }

        /// <summary>
        /// Stays empty until OnAppearing runs, because nothing else in this class sets it.
        /// </summary>
        string currentTheme = string.Empty;
        public string CurrentTheme
        {
            get => currentTheme;
            set => SetProperty(ref currentTheme, value);
        }
        string cwsId = string.Empty;
        public string CWSID
        {
            get => cwsId;
            set => SetProperty(ref cwsId, value);
        }
        
        /// <summary>
        /// Starts true, and VersionUpdate sets it to false; nothing in this class sets it back to
        /// true.
        /// </summary>
        bool isEditable = true;
        public bool IsEditable {
            get => isEditable;
            set => SetProperty(ref isEditable, value);
        }

        /// <summary>
        /// IsUpdateVisible, IsIOS, IsAndroid and AppUrl together drive the update banner, and only
        /// VersionUpdate changes them.
        /// </summary>
        bool isUpdateVisible;
        public bool IsUpdateVisible
        {
            get => isUpdateVisible;
            set => SetProperty(ref isUpdateVisible, value);
        }

        bool isIOS;
        public bool IsIOS
        {
            get => isIOS;
            set => SetProperty(ref isIOS, value);
        }

        bool isAndroid;
        public bool IsAndroid
        {
            get => isAndroid;
            set => SetProperty(ref isAndroid, value);
        }

        string appUrl;
        public string AppUrl
        {
            get => appUrl;
            set => SetProperty(ref appUrl, value);
        }

        /// <summary>
        /// Stays false until ApiHelper.GetIsFeedback returns during UpdateUserInfoAsync.
        /// </summary>
        bool isFeedback;
        public bool IsFeedback
        {
            get => isFeedback;
            set => SetProperty(ref isFeedback, value);
        }


        public SettingViewModel()
        {
            Logger.o.Info("SettingViewModel()");

            IsEditable = true;
            IsUpdateVisible = false;
            LogoutCommand = new Command(() => LogoutCommandFunction());
            
            RefreshCommand = new Command(() => RefreshCommandFunction());


            // Not awaited, so the constructor returns before the feedback flag is fetched and the
            // profile fields may be filled in after binding.
            UpdateUserInfoAsync();




            // The flag is checked only once, at construction; an update found later reaches this
            // instance through the AppVersionUpdated message.
            if (AuthService.I.IsAppUpdateAvailable)
            {

                VersionUpdate();
            }

            // Subscriptions are never removed here, so each new instance stays registered with
            // MessagingCenter.
            MessagingCenter.Subscribe<Application, bool>(this, "UserChanged", (app, hasUpdate) =>
            {
                // A false payload leaves the displayed profile as it is.
                if (hasUpdate)
                {
                    UpdateUserInfoAsync();
                }
            });

            MessagingCenter.Subscribe<Application>(this, "AppVersionUpdated", (app) =>
            {
                Logger.o.Info("SettingViewModel AppVersionUpdate");
      
                VersionUpdate();
              
            });

        }

        /// <summary>
        /// An available update turns editing off and shows the update link for the current
        /// platform.
        /// </summary>
        private void VersionUpdate()
        {
            Logger.o.Info("SettingViewModel.VersionUpdate");

            IsEditable = false;
            IsUpdateVisible = true;
            AppUrl = AuthService.I.AppUpdateUrl;

            // Every platform other than iOS selects the Android flags, not just Android itself.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsIOS = true;
                IsAndroid = false;
            }
            else
            {
                IsIOS = false;
                IsAndroid = true;
            }

        }


        private async Task UpdateUserInfoAsync()
        {
            Logger.o.Info("SettingViewModel UpdateUserInfo");
            var callback = AuthService.I.UserProfile;
            UserLoginName = callback.UserLoginName;
            // The language is checked separately for each field, so the dealer and user names use
            // whatever language is active when this method runs.
            Dealer = Utility.IsEN() ? callback.DealerName_EN : callback.DealerName_CN;
            UserName = Utility.IsEN() ? callback.UserName_EN : callback.UserName_CN;
            Email = callback.Email;
            Mobile = callback.PhoneNumber;
            CWSID = callback.CWSID;

            // Awaited before masking, so the full phone number stays bound until this call
            // returns.
            IsFeedback = await ApiHelper.GetIsFeedback();

            //Mask the middle four digits of the phone number
            if (Mobile?.Length == 11)
            {
                // Keeps the first three and the last four characters; for example, 12345678901
                // becomes 123****8901. A number of any other length, or a null one, is shown
                // unmasked.
                Mobile = Mobile.Substring(0, 3) + "****" + Mobile.Substring(7);
            }           
        }

        public ICommand LogoutCommand { get; }
        protected async void LogoutCommandFunction()
        {
          
            Logger.o.Info("SettingViewModel.LogoutCommandFunction");
            // The user is asked to confirm only when the queue still holds items; an empty queue
            // logs out at once.
            if (!QueueHelper.IsEmpty())
            {
                // Returns true only when the confirm button is chosen; declining returns at once,
                // so neither logout nor cookie clearing happens.
                bool isLogout = await PopupAlert.DisplayAsync(AppResources.ConfirmLogoutTitle, AppResources.ConfirmLogoutText, AppResources.ConfirmLogoutButton, AppResources.Back);
                if (isLogout)
                {
                    await AuthService.I.Logout();
                }
                else
                {
                    return;
                }
            }
            else
            {
                await AuthService.I.Logout();
            }

            // Cookies are cleared only after the user has logged out.
            DependencyService.Get<IHybridCookieSaver>().ClearHttpCookies();

        }
      
     



        protected async void RefreshCommandFunction()
        {
            Logger.o.Info("SettingViewModel.RefreshCommandFunction");

            // Called on the AuthService type itself rather than through the AuthService.I instance
            // used elsewhere in this class.
            await AuthService.UpdatePermissionsAsync();
            // Resets the pull-to-refresh indicator once permissions have been updated.
            IsBusy = false;
        }
        public void OnAppearing()
        {
            Logger.o.Info("SettingViewModel.OnAppearing");
            // Any mode other than DarkMode or System, including any mode added later, shows the
            // light-mode label.
            if (ThemeService.I.Current == ThemeService.Mode.DarkMode)
            {
                CurrentTheme = AppResources.DarkMode;
            }
            else if (ThemeService.I.Current == ThemeService.Mode.System)
            {
                CurrentTheme = AppResources.FollowSystem;
            }
            else
            {
                CurrentTheme = AppResources.LightMode;
            }
        }
    }
}
