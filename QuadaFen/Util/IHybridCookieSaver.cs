/*
 * Declares the same save and load pair as ICookieSaver plus a third operation that clears HTTP
 * cookies.
 */
namespace QuadaFen.Util
{
    public interface IHybridCookieSaver
    {
        void SaveHttpCookies();

        void LoadHttpCookies();

        void ClearHttpCookies();
    }
}
