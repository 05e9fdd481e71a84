/*
 * Android side of the app's theme handling. It reports whether the OS offers a dark mode, reads
 * the current system night setting, sets the AppCompat night mode for the app and colors the
 * status bar. The status bar call also turns the bar's icons dark on light colors. It uses the
 * insets controller on API 30 and above and the older system UI visibility flags below it.
 */
using AndroidX.AppCompat.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using xf = Xamarin.Forms;
using QuadaFen.PlatformServices;
using QuadaFen.Services;
using Xamarin.Essentials;
using Android.App;
using Android.OS;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.OSThemeService))]
namespace QuadaFen.Droid.PlatformServices
{
    class OSThemeService : IOSThemeService
    {
        public bool IsDarkModeSupported()
        {
            // Dark mode counts as supported from the version in Consts.Config.BuildVersionCodesQ.
            return (int)Android.OS.Build.VERSION.SdkInt >= Consts.Config.BuildVersionCodesQ; 
        }

        public ThemeService.Mode GetSystemTheme()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 8)
            {
                return ThemeService.Mode.LightMode;
            }

            // Only the night-yes flag yields dark, and every other night setting falls through to
            // light.
            var uiMode = Application.Context.Resources.Configuration.UiMode;
            return uiMode.HasFlag(UiMode.NightYes) ? ThemeService.Mode.DarkMode :
                   uiMode.HasFlag(UiMode.NightNo) ? ThemeService.Mode.LightMode :
                   ThemeService.Mode.LightMode; 
        }

        public void SetAppTheme(ThemeService.Mode mode)
        {
            // Any mode other than the three handled ones leaves the current night mode unchanged.
            switch (mode)
            {
                case ThemeService.Mode.DarkMode: AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightYes; break;
                case ThemeService.Mode.LightMode: AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo; break;
                case ThemeService.Mode.System: AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightFollowSystem; break;
                default: break;
            }
        }

        public void SetStatusBarBackgroundColor(xf.Color color)
        {
            var isLight = color.Luminosity > 0.5; // to set the status bar text/icons to dark color if true
            // Requires a current activity, because the colors are applied to its window.
            var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
            // The window must draw system bar backgrounds for SetStatusBarColor to take effect.
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            window.SetStatusBarColor(color.ToAndroid());

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                if (isLight)
                {
                    // Passing the LightStatusBars mask as both value and mask turns dark status
                    // icons on, and passing 0 with that mask turns them off.
                    window.InsetsController.SetSystemBarsAppearance(
                        (int)WindowInsetsControllerAppearance.LightStatusBars,
                        (int)WindowInsetsControllerAppearance.LightStatusBars);
                }
                else
                {
                    window.InsetsController.SetSystemBarsAppearance(
                        0,
                        (int)WindowInsetsControllerAppearance.LightStatusBars);
                    window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
                }
            }
            else
            {
                if (isLight)
                {
                    // From API 26 the navigation bar icons are also made dark, while earlier
                    // versions get only the status bar flag.
                    window.DecorView.SystemUiVisibility = ((int)Build.VERSION.SdkInt >= 26)
                                     ? (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LightNavigationBar)
                                     : (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                }
                else
                {
                    // Visible is zero, so this clears every system UI flag, including the light
                    // status and navigation bar flags.
                    window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
                }
            }
        }
    }
}
