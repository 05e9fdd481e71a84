/*
 * Platform contract to check dark-mode support, apply or read a ThemeService.Mode, and set the
 * status bar to a Xamarin.Forms Color.
 */
using QuadaFen.Services;
using Xamarin.Forms;

namespace QuadaFen.PlatformServices
{
    public interface IOSThemeService
    {
        bool IsDarkModeSupported();
        void SetAppTheme(ThemeService.Mode mode);
        ThemeService.Mode GetSystemTheme();
        void SetStatusBarBackgroundColor(Color color);
    }
}
