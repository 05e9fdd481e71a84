/*
 * Manages the WebView cookie store. SaveHttpCookies persists current cookies, ClearHttpCookies
 * deletes every cookie and then persists the empty store, and LoadHttpCookies does nothing.
 */
using QuadaFen.Util;
using Android.Webkit;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.Util.HybridCookieSaver))]
namespace QuadaFen.Droid.Util
{
    /// <summary>
    /// Removes Cookies
    /// </summary>
    public class HybridCookieSaver : IHybridCookieSaver
    {
        public void SaveHttpCookies()
        {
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

        public void ClearHttpCookies()
        {
            CookieManager.Instance.RemoveAllCookie();

            // The flush or sync after removal writes the cleared state to storage, so the cookies
            // do not come back in a later session.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
            
                CookieManager.Instance.Flush();
            }
            else
            {
                CookieSyncManager.Instance.Sync();
            }
        }

    }

}
