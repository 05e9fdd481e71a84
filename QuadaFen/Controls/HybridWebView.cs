/*
 * Extends WebView with a bindable Uri string and three events that callers raise through public
 * methods. SaveCookie and LoadCookie only raise their request events, and _LoadingPage raises
 * LoadingPage with a URL and a progress value. RegisterAction stores a single string callback,
 * InvokeAction passes data to it, and Cleanup clears it.
 */
using System;
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridWebView), default(string), BindingMode.TwoWay);

        /// <summary>
        /// Raised only by _LoadingPage; the handler receives the URL and progress in
        /// WebViewLoadingEventArgs.
        /// </summary>
        public event EventHandler<WebViewLoadingEventArgs> LoadingPage;
        /// <summary>
        /// These two events carry no data; with no subscriber, SaveCookie and LoadCookie do
        /// nothing.
        /// </summary>
        public event EventHandler _SaveCookieRequested;
        public event EventHandler _LoadCookieRequested;

        public void SaveCookie()
        {
            _SaveCookieRequested?.Invoke(this, EventArgs.Empty);
        }

        public void LoadCookie()
        {
            _LoadCookieRequested?.Invoke(this, EventArgs.Empty);
        }

        public void _LoadingPage(string url, int progress)
        {
            LoadingPage?.Invoke(this, new WebViewLoadingEventArgs() { Url = url, Progress = progress });
        }

        public class WebViewLoadingEventArgs : EventArgs
        {
            public string Url;
            public int Progress;
        }

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Holds one callback; a second RegisterAction call replaces the first rather than adding
        /// to it.
        /// </summary>
        private Action<string> action;

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Drops the call silently when no callback is registered, after Cleanup, or when data
            // is null, so callers get no error in those cases.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }
}
