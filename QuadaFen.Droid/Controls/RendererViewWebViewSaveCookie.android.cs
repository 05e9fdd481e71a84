/*
 * Configures the native Android WebView behind a WebViewSaveCookie control and reports
 * page-loading progress back to that Forms element. When the renderer is bound to a new element,
 * it turns on JavaScript and DOM storage, sets viewport, zoom, text size and encoding, makes the
 * background transparent, and attaches a chrome client that holds the new element. The chrome
 * client passes each progress update, with the current URL, to the element's _LoadingPage method.
 * Detaching from an old element clears both native clients. Any exception during this setup is
 * logged and not rethrown.
 */
using Android.Content;
using Android.Webkit;
using QuadaFen;
using QuadaFen.Controls;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.WebViewSaveCookie), typeof(QuadaFen.Droid.Controls.WebViewSaveCookieRenderer))]
namespace QuadaFen.Droid.Controls
{
    public class WebViewSaveCookieRenderer : WebViewRenderer
    {
        public WebViewSaveCookieRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // The base call comes first because the base renderer creates Control for a new
            // element, and the settings below need it to exist.
            base.OnElementChanged(e);

            try
            {                
                var oldElement = e.OldElement;
                // Clearing the clients stops callbacks to a chrome client that still holds the
                // previous element.
                if (oldElement != null && Control != null)
                {
                    Control.SetWebChromeClient(null);
                    Control.SetWebViewClient(null);
                }

                var newElement = e.NewElement;
                if (newElement != null && Control != null)
                {
                    var webview = Control;
                    var settings = webview.Settings;
                    settings.JavaScriptEnabled = true;
                    settings.DomStorageEnabled = true;
                    // With wide viewport on, a page's viewport meta tag sets the layout width, and
                    // overview mode zooms a page without one out to fit the screen width.
                    settings.LoadWithOverviewMode = true;
                    settings.UseWideViewPort = true;
                    settings.BuiltInZoomControls = true;
                    settings.DisplayZoomControls = false; //Hide zoom controls
                    // Compatibility mode lets a secure page load some insecure subresources
                    // instead of blocking them all.
                    settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                    settings.SetSupportZoom(false);
                    // A fixed 100 percent text zoom keeps page text from scaling with the device's
                    // font-size setting.
                    settings.TextZoom = 100;    //Make sure that font same with ios
                    settings.DefaultTextEncodingName = "utf-8";
                    ((Android.Webkit.WebView)Control).SetBackgroundColor(Android.Graphics.Color.Transparent);    //Make sure background of browser is transparent

                    // The element is cast with "as", so a non-WebViewSaveCookie element gives a
                    // null reference, which OnProgressChanged tolerates through its
                    // null-conditional call.
                    Control.SetWebChromeClient(new RendererChromeClient(this, e.NewElement as WebViewSaveCookie));
                }
                           
            }
            catch (Exception ex)
            {
                // The failure is only logged, so the control may be left with part of its settings
                // applied.
                Logger.o.Error(ex);
            }
        }

        /// <summary>
        /// Translates native page start and finish callbacks into the Forms Navigating and
        /// Navigated events, and shows load errors in a toast.
        /// </summary>
        private class RendererWebViewClient : WebViewClient
        {
            WebViewSaveCookieRenderer _renderer;

            public RendererWebViewClient(WebViewSaveCookieRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                base.OnReceivedSslError(view, handler, error);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                var source = new Xamarin.Forms.UrlWebViewSource()
                { Url = url };
                // Navigated is reported as a successful new-page load for every finished page,
                // built from the URL the WebView gives.
                Xamarin.Forms.WebNavigatedEventArgs newArgs = new Xamarin.Forms.WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success);
                // If the renderer has no element controller, the event is silently skipped.
                _renderer.ElementController?.SendNavigated(newArgs);
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                var source = new Xamarin.Forms.UrlWebViewSource()
                { Url = url };
                Xamarin.Forms.WebNavigatingEventArgs newArgs = new Xamarin.Forms.WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                _renderer.ElementController?.SendNavigating(newArgs);
            }
            /// <summary>
            /// The toast shows the failing URL, error code and description, and the base handler
            /// runs only after the toast task completes.
            /// </summary>
            public override async void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                await PopupToast.Display(string.Format("Open webpage error: {0} \n {1} {2}", request.Url, error.ErrorCode, error.DescriptionFormatted), null);
                base.OnReceivedError(view, request, error);
            }

            /// <summary>
            /// Same toast as above, but with the HTTP status code and reason phrase from the
            /// response.
            /// </summary>
            public override async void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)  
            {
                await PopupToast.Display(string.Format("Open webpage error: {0} \n {1} {2}", request.Url, errorResponse.StatusCode, errorResponse.ReasonPhrase), null);
                base.OnReceivedHttpError(view, request, errorResponse);
            }
        }

        private class RendererChromeClient : WebChromeClient
        {
            WebViewSaveCookieRenderer parentWV;
          
            WebViewSaveCookie webview;
            public RendererChromeClient(WebViewSaveCookieRenderer parent, WebViewSaveCookie wv)
            {
                webview = wv;
                parentWV = parent;                
            }

            public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                
                // Before the first page has a URL, progress updates are dropped rather than passed
                // on with a null URL.
                if (view != null && view.Url != null)
                {
                    // Android reports newProgress from 0 to 100, and the value is passed through
                    // unchanged.
                    webview?._LoadingPage(view.Url, newProgress);
                }


            }
        }


    }
  
}
