/*
 * Binds the theme settings page to ThemeService: IsFollowSystem and IsDarkMode mirror the stored
 * mode, and their setters write a new mode back to the service before raising change events. The
 * constructor fills the backing fields directly, so creating the view model neither changes the
 * theme nor raises events. Tap commands and ToggleSystemMode all go through these setters.
 */
using QuadaFen.Services;
using QuadaFen.Resources;
using Xamarin.Forms;
using QuadaFen.Util;

namespace QuadaFen.ViewModels
{
    public class DarkModeViewModel : BaseViewModel
    {
        private bool isFollowSystem;
        public bool IsFollowSystem
        {
            get { return isFollowSystem; }
            set
            {
                if (value)
                {
                    ThemeService.I.Current = ThemeService.Mode.System;
                }
                else
                {
                    // Leaving system mode picks the explicit mode matching the OS theme, e.g. an
                    // OS in dark gives IsDarkMode true and Current DarkMode, so the visible theme
                    // stays the same.
                    IsDarkMode = (ThemeService.OSThemeService.GetSystemTheme() == ThemeService.Mode.DarkMode);
                }

                SetProperty(ref isFollowSystem, value);
            }
        }

        public bool IsDarkModeSupported
        {
            // Read from the OS service on each get and never raises a change event.
            get { return ThemeService.OSThemeService.IsDarkModeSupported(); }
        }

        private bool isDarkMode;
        public bool IsDarkMode
        {
            get { return isDarkMode; }
            set
            {
                // The service mode is written on every assignment, even when the flag is
                // unchanged; SetProperty below decides only whether an event is raised.
                ThemeService.I.Current = value ? ThemeService.Mode.DarkMode : ThemeService.Mode.LightMode;

                SetProperty(ref isDarkMode, value);
            }
        }

        public Command LightModeTappedCommand { get; }
        public Command DarkModeTappedCommand { get; }

        public DarkModeViewModel()
        {
            Logger.o.Info($"DarkModeModel()");

            var currentTheme = ThemeService.I.Current;
            // Assigning the fields rather than the properties avoids the setters writing the
            // current mode back to ThemeService.
            isFollowSystem = currentTheme == ThemeService.Mode.System;
            isDarkMode = currentTheme == ThemeService.Mode.DarkMode;

            LightModeTappedCommand = new Command(LightModeTapped);
            DarkModeTappedCommand = new Command(DarkModeTapped);
        }

        void LightModeTapped()
        {
            Logger.o.Info($"DarkModeViewModel.LightModeTapped");

            IsDarkMode = false;
        }

        void DarkModeTapped()
        {
            Logger.o.Info($"DarkModeViewModel.DarkModeTapped");

            IsDarkMode = true;
        }

        public void ToggleSystemMode(bool isSwitchOn)
        {
            Logger.o.Info($"DarkModeViewModel.ToggleSysemMode");

            IsFollowSystem = isSwitchOn;
        }
    }
}
