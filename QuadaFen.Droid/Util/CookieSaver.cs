/*
 * Writes the WebView's cookies to persistent storage when asked, and LoadHttpCookies does nothing.
 */
using QuadaFen.Util;
using Android.Webkit;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.Util.CookieSaver))]
namespace QuadaFen.Droid.Util
{
    /// <summary>
    /// Persists Cookies
    /// </summary>
    public class CookieSaver : ICookieSaver
    {
        public void SaveHttpCookies()
        {
            // CookieManager.Flush is used from API 21, and older versions persist through
            // CookieSyncManager.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                CookieManager.Instance.Flush();
            }
            else
            {
                CookieSyncManager.Instance.Sync();
            }
        }

        public void LoadHttpCookies()
        {
        }
    }

}
