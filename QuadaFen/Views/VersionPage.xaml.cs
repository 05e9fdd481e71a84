/*
 * Shows the version page and hides a debug menu behind its logo. The constructor's parameter
 * decides whether the tab bar and close icon appear, which in turn decides whether Return_Tapped
 * closes the page. Tapping the logo counts clicks until debug mode is turned on, and after that
 * each tap opens DisplayPopupMenu. From there the menu changes logging, error display and the PIN
 * timeout. The link handlers mark a label as visited and open its address in the system browser.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuadaFen.Util;
using QuadaFen.Api;
using QuadaFen.ViewModels;
using resx = QuadaFen.Resources;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionPage : ContentPage
    {
        /// <summary>
        /// Counts logo taps for this instance; VersionPage_Appearing sets it back to zero each time
        /// the page appears.
        /// </summary>
        private int clickCount;
        /// <summary>
        /// Static, so once debug mode is on it stays on for every later VersionPage in the process,
        /// while the tap count starts over per instance.
        /// </summary>
        private static bool isDebugEnabled;
        /// <summary>
        /// The menu text doubles as the value DisplayActionSheet returns, so each option is matched
        /// against these same constants.
        /// </summary>
        private static class DebugOptions
        {
            public const string ShareLog = "Share Logs";
            public const string SetLogOff = "Set Log Level = off";
            public const string SetLogWarn = "Set Log Level = Warn";
            public const string SetLogInfo = "Set Log Level = Info";
            public const string SetLogToast = "Show Errors in Toast";
            public const string HideError = "Hide Errors";
            public const string ShortPINWait = "1 Second Show PIN";
        }

        public VersionPage(int param)
        {
            InitializeComponent();

            // Only a value of 1 shows the tab bar and the close icon; any other value hides both.
            if (param == 1 )
            {
                Shell.SetTabBarIsVisible(this, true);
                CloseIcon.IconImageSource = "global_dismiss";
            }
            else
            {
                Shell.SetTabBarIsVisible(this, false);
                CloseIcon.IconImageSource = "";
            }

            this.BindingContext = new VersionViewModel();
            Appearing += VersionPage_Appearing;

            Logger.o.Info("VersionPage initialized");
        }

        private void VersionPage_Appearing(object sender, EventArgs e)
        {
            clickCount = 0;
        }

        private void VersionLogo_Clicked(object sender, EventArgs e)
        {
            if (isDebugEnabled)
                DisplayPopupMenu();
            else
            {
                // The count goes up on taps one to five, so the sixth tap turns on debug mode and
                // the seventh opens the menu.
                if (clickCount == 5)
                {
                    ShowStatus("Debug Menu is enabled. Log is " + (Logger.IsLogEnabled ? "ON" : "OFF"));
                    isDebugEnabled = true;
                }
                else
                    clickCount++;
            }
        }

        private void ShowStatus(string statusText)
        {
            label_status.Text = statusText;
        }

        /// <summary>
        /// Async void, so callers cannot await it; the catch below shows any failure in an alert
        /// instead of letting it escape.
        /// </summary>
        public async void DisplayPopupMenu()
        {
            try
            {
                string[] strOptions = {
                    DebugOptions.ShareLog,
                    DebugOptions.SetLogOff,
                    DebugOptions.SetLogWarn,
                    DebugOptions.SetLogInfo,
                    DebugOptions.SetLogToast,
                    DebugOptions.HideError,
                    DebugOptions.ShortPINWait
                    };
                // Picking Cancel or closing the sheet matches none of the branches, so nothing
                // changes.
                var action = await DisplayActionSheet("Debug", "Cancel", null, strOptions);
                if (action == DebugOptions.ShareLog)
                {
                    string zipFilename = await Logger.CreateZipFile();
                    // The log is shared only when a zip file name came back; a null or empty name
                    // skips sharing.
                    if (string.IsNullOrEmpty(zipFilename) == false)
                    {
                        await Logger.ShareLog(zipFilename);
                    }
                }
                else if (action == DebugOptions.SetLogOff)
                {
                    // The three log-level branches each echo the chosen option text into the
                    // status label.
                    Logger.ChangeLogLevel(NLog.LogLevel.Off);
                    ShowStatus(action);
                }
                else if (action == DebugOptions.SetLogWarn)
                {
                    Logger.ChangeLogLevel(NLog.LogLevel.Warn);
                    ShowStatus(action);
                }
                else if (action == DebugOptions.SetLogInfo)
                {
                    Logger.ChangeLogLevel(NLog.LogLevel.Info);
                    ShowStatus(action);
                }
                else if (action == DebugOptions.SetLogToast)
                {
                    await PopupToast.Display("Show All Errors in Toast", "Error messages will be displayed here.\n这里将显示调试信息。");
                    ApiHelper.IsErrorVisible = true;
                }
                else if (action == DebugOptions.HideError)
                {
                    await PopupToast.Display("API errors will be hidden.",null);
                    ApiHelper.IsErrorVisible = false;
                }
                else if ( action == DebugOptions.ShortPINWait)
                {
                    // This branch sets the timeout to one second and, unlike the log-level
                    // branches, shows no status.
                    Consts.Config.PINExpiredSeconds = 1;
                }
            }
            catch (Exception ex)
            {
                await PopupAlert.Display("Log", ex.Message, "Close", true);
            }
        }

        void LearnMore_Tapped(object sender, System.EventArgs e)
        {
            learnmore_lable.TextColor = Color.DarkRed;
            // The resource string must parse as an absolute URI, or the Uri constructor throws.
            // The open call is not awaited, so the handler returns before the browser opens.
            Launcher.OpenAsync(new Uri(resx.AppResources.LearnmoreUrl));
        }

        async void Return_Tapped(object sender, System.EventArgs e)
        {
            // The tab bar is visible only when the constructor got 1, so pages built with any
            // other value ignore this tap.
            if (Shell.GetTabBarIsVisible(this))
                await Shell.Current.Navigation.PopModalAsync();
        }

        void ChinaHyperlink_Tapped(object sender, System.EventArgs e)
        {
            // Like the other link handlers, this recolors the tapped label as a visited mark, then
            // opens its resource address.
            ChinaHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri(resx.AppResources.ChinaUrl));
        }

        void CISHyperlink_Tapped(object sender, System.EventArgs e)
        {
            CISHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri(resx.AppResources.CISUrl));
        }

        void APHyperlink_Tapped(object sender, System.EventArgs e)
        {
            APHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri(resx.AppResources.APUrl));
        }

        void IndiaHyperlink_Tapped(object sender, System.EventArgs e)
        {
            IndiaHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri(resx.AppResources.IndiaUrl));
        }

        void AMEHyperlink_Tapped(object sender, System.EventArgs e)
        {
            AMEHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri(resx.AppResources.AMEUrl));
        }

        void BeiAnHyperlink_Tapped(object sender, System.EventArgs e)
        {
            BeianHyperlink.TextColor = Color.DarkRed;
            Launcher.OpenAsync(new Uri("https://beian.miit.gov.cn"));
        }
    }
}
