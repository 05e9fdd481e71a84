/*
 * Keeps the app's theme mode (dark, light or following the system), applies it and persists it in
 * Preferences under "ThemeMode". Setting Current calls the platform theme service, swaps the
 * merged resource dictionary for a dark or light theme and sets UserAppTheme. In System mode the
 * RequestedThemeChanged handler swaps colors when the OS theme changes. The singleton is built on
 * first access and loads the saved mode, and OnDestroy drops it so the next access builds a new
 * one.
 */
using System;
using System.Collections.Generic;
using QuadaFen.PlatformServices;
using QuadaFen.Themes;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Services
{
    public class ThemeService
    {
        public enum Mode
        { 
            /// <summary>
            /// None is currentMode's initial value, so LoadDisplayMode's first assignment of any
            /// other mode is not skipped as unchanged.
            /// </summary>
            None = 0,
            DarkMode = 1,
            LightMode = 2,
            System = 3
        }

        private Mode currentMode;
        /// <summary>
        /// The mode of the colors actually shown, as opposed to currentMode, which may be System.
        /// </summary>
        private Mode currentDisplayMode = Mode.LightMode;
        static ThemeService instance;
        /// <summary>
        /// ChangeThemeColor polls for SecondaryColor up to 10 times with 100 ms between tries,
        /// blocking its thread for up to about a second.
        /// </summary>
        const int MillisecondsDelay = 100;
        const int NumberOfRetries = 10;

        private ThemeService()
        {
            Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
            LoadDisplayMode();
        }

        public static ThemeService I
        {
            get
            {
                if (instance == null)
                    instance = new ThemeService();
                return instance;
            }
        }

        public Mode Current
        {
            get => currentMode;
            set
            {
                // Setting the same mode again neither reapplies it nor saves it. SetTheme runs
                // while currentMode still holds the previous mode.
                if (currentMode == value)
                    return;
                SetTheme(value);
                currentMode = value;
                SaveDisplayMode();
            }
        }

        private void SetTheme(Mode mode)
        {
            Logger.o.Info("ThemeService SetTheme");
            OSThemeService.SetAppTheme(mode);
            switch (mode)
            {
                case Mode.DarkMode:
                    ChangeThemeColor(true);
                    Application.Current.UserAppTheme = OSAppTheme.Dark;
                    currentDisplayMode = Mode.DarkMode;
                    break;
                case Mode.LightMode:
                    ChangeThemeColor(false);
                    Application.Current.UserAppTheme = OSAppTheme.Light;
                    currentDisplayMode = Mode.LightMode;
                    break;
                case Mode.System:
                    var systemTheme = OSThemeService.GetSystemTheme();
                    ChangeThemeColor(systemTheme == Mode.DarkMode);
                    Application.Current.UserAppTheme = OSAppTheme.Unspecified;
                    // Any system theme other than DarkMode is shown as light.
                    currentDisplayMode = (systemTheme == Mode.DarkMode) ? Mode.DarkMode : Mode.LightMode;
                    // Removing before adding keeps at most one subscription from this instance,
                    // even though the constructor already subscribed.
                    Application.Current.RequestedThemeChanged -= Current_RequestedThemeChanged;
                    Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
                    break;
                default:
                    break;
            }

        }

        public static IOSThemeService OSThemeService
        {
            get => DependencyService.Get<IOSThemeService>();
        }

        public Mode CurrentDisplayMode { get => currentDisplayMode; set => currentDisplayMode = value; }

        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            Logger.o.Info("ThemeService Current_RequestedThemeChanged");
            // Ignored unless following the system. A request that is neither Dark nor Light leaves
            // the colors unchanged.
            if (currentMode != Mode.System)
            {
                return;
            }
            if (e.RequestedTheme.Equals(OSAppTheme.Dark))
            {
                CurrentDisplayMode = Mode.DarkMode;
                ChangeThemeColor(true);
            }
            else if (e.RequestedTheme.Equals(OSAppTheme.Light))
            {
                CurrentDisplayMode = Mode.LightMode;
                ChangeThemeColor(false);
            }
        }

        private void ChangeThemeColor(bool isDarkTheme)
        {
            Logger.o.Info("ThemeService ChangeThemeColor");
            ICollection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            if (mergedDictionaries != null)
            {
                // All merged dictionaries are removed, leaving only the one theme dictionary.
                mergedDictionaries.Clear();
                if (isDarkTheme)
                {
                    mergedDictionaries.Add(new DarkTheme());

                }
                else
                {
                    mergedDictionaries.Add(new LightTheme());
                }

                int numberOfRetries = 0;

                // Example: if SecondaryColor resolves on the third try, the loop breaks with
                // numberOfRetries at 2 and no warning. If it never resolves, each of the ten
                // failed tries sleeps 100 ms and numberOfRetries ends at 10, which logs the
                // warning.
                for(;numberOfRetries<NumberOfRetries;numberOfRetries++)
                {
                    object color = null;
                    try
                    {
                        color = Application.Current.Resources["SecondaryColor"];
                    }
                    catch(Exception e)
                    {
                        Logger.o.Error(e);
                    }
                    if (color != null)
                        break;
                    System.Threading.Thread.Sleep(MillisecondsDelay);
                }

                if (numberOfRetries >= NumberOfRetries)
                {
                    Logger.o.Warn("Cannot find SecondaryColor after set theme");
                }

                // On iOS the status bar is only recolored when Shell has a current page; other
                // platforms always recolor it.
                if (Device.RuntimePlatform != Device.iOS || Shell.Current.CurrentPage != null)
                {
                    // SettingsPage takes its own top background color for the status bar.
                    string colorKey = (Shell.Current.CurrentPage is SettingsPage) ? "SettingTopBackgroundColor" : "NavigationBarColor";
                    OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources[colorKey]);
                }

                // Lets subscribers to "ThemeChanged" from this service refresh after the swap,
                // including swaps caused by a system theme change.
                MessagingCenter.Send(this, "ThemeChanged");
            }
            else
            {
                Logger.o.Warn("Cannot get MergedDictionaries");
            }
        }

        private void LoadDisplayMode()
        {
            // Example: on first run on a device with dark-mode support nothing is saved, so
            // Preferences returns System (3). The setter sees None differs from System, then
            // applies and saves it.
            Mode defaultMode = OSThemeService.IsDarkModeSupported() ? Mode.System : Mode.LightMode;
            Current = (Mode)Preferences.Get("ThemeMode", (int)defaultMode);
            if (Current == Mode.System)
            {
                // Overwrites the display mode with the raw system theme after SetTheme has mapped
                // it.
                CurrentDisplayMode = OSThemeService.GetSystemTheme();
            }
        }

        private void SaveDisplayMode()
        {
            Preferences.Set("ThemeMode", (int)Current);
        }
        //for hot fix phone theme change icon miss color
        public static void ReloadImages(Layout<View> layout)
        {
            // Recurses only into Grid and StackLayout children; images inside other containers are
            // not refreshed.
            foreach (View item in layout.Children)
            {
                if (item is Image)
                {
                    Image image = (Image)item;
                    var imageSource = image.Source;
                    // Assigning another source first makes the reassignment of the original a real
                    // property change, so the image reloads.
                    image.Source = "global_cloud";
                    image.Source = imageSource;
                }
                else if (item is ImageButton)
                {
                    ImageButton imageButton = (ImageButton)item;
                    var imageSource = imageButton.Source;
                    imageButton.Source = "global_cloud";
                    imageButton.Source = imageSource;
                }
                if (item is Grid || item is StackLayout)
                {
                    ReloadImages((Layout<View>)item);
                }
            }
        }


        public static void OnDestroy()
        {
            instance = null;
        }
    }
}
