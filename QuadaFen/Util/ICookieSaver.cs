/*
 * Declares a paired save and load operation for HTTP cookies, both parameterless.
 */
using NLog;
using QuadaFen.Services;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.Util
{
    public interface ICookieSaver
    {
        void SaveHttpCookies();

        void LoadHttpCookies();
    }
}
