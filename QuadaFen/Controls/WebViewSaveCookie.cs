/*
 * A WebView that exposes cookie save and load requests, and page loading progress, as events.
 * Calling SaveCookie, LoadCookie or _LoadingPage raises the matching event for every subscribed
 * handler, and does nothing when none are subscribed.
 */
using Rg.Plugins.Popup.Extensions;
using QuadaFen.Views;
using System;
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class WebViewSaveCookie : WebView
    {
        public event EventHandler<WebViewLoadingEventArgs>
        LoadingPage;

        public event EventHandler
            _SaveCookieRequested;

        public event EventHandler
            _LoadCookieRequested;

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
            this.LoadingPage?.Invoke(this, new WebViewLoadingEventArgs
            {
                Url = url,
                Progress = progress,
            });
        }

        /// <summary>
        /// Public fields, not properties, carry the page address and progress to LoadingPage
        /// handlers.
        /// </summary>
        public class WebViewLoadingEventArgs : EventArgs
        {
            public int Progress;
            public string Url;
        }
    }
}
