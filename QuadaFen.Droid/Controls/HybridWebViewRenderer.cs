/*
 * Android renderer for HybridWebView that configures the native WebView for script-driven pages
 * and links it to the shared control. When an element is attached, it enables JavaScript and DOM
 * storage and sets zoom and viewport options. It also installs a chrome client that reports
 * loading progress to the control and exposes a JSBridge object to page script as jsObj. When an
 * element is replaced or the renderer is disposed, the control's Cleanup is called. A nested
 * WebViewClient type turns page start and finish into Xamarin.Forms navigation events, cancels
 * loads on SSL errors and shows a toast on load errors.
 */
using System;

using Android.Webkit;
using Android.Runtime;
using Android.OS;
using Android.Annotation;
using Android.Graphics;
using Android.Content;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Android.Provider;
using Android.Net;
using Android.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using xForms = Xamarin.Forms.Forms;
using android = Android.App;

using Java.IO;
using static Android.Provider.Settings;
using Java.Lang;
using Xamarin.Forms.Internals;

using Xamarin.Essentials;
using QuadaFen.Util;
using QuadaFen.Views;
using QuadaFen.Controls;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.HybridWebView), typeof(QuadaFen.Droid.Controls.HybridWebViewRenderer))]
namespace QuadaFen.Droid.Controls
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        Context _context;
        public HybridWebViewRenderer(Android.Content.Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

			// Any exception during setup is logged and swallowed, so a failed configuration leaves
			// the view partly set up rather than crashing the page.
			try
			{
				// Detach path: clearing the clients and the script interface stops the native view
				// from calling back into the old element.
				if (e.OldElement != null && Control != null)
				{
					Control.SetWebChromeClient(null);

					Control.SetWebViewClient(null);
					Control.RemoveJavascriptInterface("jsBridge");

					((HybridWebView)Element).Cleanup();
				}
				if (e.NewElement != null && Control != null)
				{
					var settings = Control.Settings;
					settings.JavaScriptEnabled = true;
					settings.DomStorageEnabled = true;
					settings.LoadWithOverviewMode = true;
					settings.UseWideViewPort = true;
					settings.BuiltInZoomControls = true;
					settings.DisplayZoomControls = false;
					// Pages loaded over HTTPS may not pull in HTTP subresources.
					settings.MixedContentMode = MixedContentHandling.NeverAllow;
					settings.SetSupportZoom(true);
					// Fixed at 100 percent so the system font-size setting does not rescale page
					// text.
					settings.TextZoom = 100;
					settings.DefaultTextEncodingName = "utf-8";

					// Lets the Forms background show behind transparent areas of the page.
					Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

					Control.SetWebChromeClient(new RendererChromeClient(this, e.NewElement as HybridWebView));
					// Page script reaches JSBridge.CurrentPage through jsObj, and the bridge holds
					// only a weak reference to this renderer.
					Control.AddJavascriptInterface(new QuadaFen.Droid.Controls.JSBridge(this), "jsObj");
				}
			}
			catch (System.Exception ex)
			{
				Logger.o.Error(ex);
			}
        }

        protected override void Dispose(bool disposing)
        {
            // The control's Cleanup runs only on explicit disposal, not on the finalizer path.
            if (disposing)
            {
                ((HybridWebView)Element).Cleanup();
            }

            base.Dispose(disposing);
        }

        class RendererWebViewClient : WebViewClient
        {
            HybridWebViewRenderer _renderer;
            public RendererWebViewClient(HybridWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                // Any certificate problem cancels the load instead of proceeding.
                handler.Cancel();
                base.OnReceivedSslError(view, handler, error);
            }

            /// <summary>
            /// The toast is shown before the base handler runs, and because the method is async
            /// void, nothing waits for it to finish.
            /// </summary>
            public override async void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request, Android.Webkit.WebResourceError error)
            {
                await PopupToast.Display($"Open webpage error: {request.Url} \n {error.ErrorCode} {error.DescriptionFormatted}");
                base.OnReceivedError(view, request, error);
            }

            public override async void OnReceivedHttpError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request, Android.Webkit.WebResourceResponse errorResponse)
            {
                await PopupToast.Display($"Open webpage error: {request.Url} \n {errorResponse.StatusCode} {errorResponse.ReasonPhrase}");
                base.OnReceivedHttpError(view, request, errorResponse);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // Every finished page is reported as Success, whatever the load outcome, and the
                // URL also serves as the source.
                var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);

                // The null check covers a renderer that no longer has an element by the time the
                // page finishes.
                _renderer.ElementController?.SendNavigated(args);
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage,
                                                             new UrlWebViewSource { Url = url },
                                                             url);

                _renderer.ElementController?.SendNavigating(args);
            }

        }

        /// <summary>
        /// Chrome client that relays loading progress to the HybridWebView it was created with.
        /// </summary>
        class RendererChromeClient : WebChromeClient
        {
            HybridWebViewRenderer parentWV;
            HybridWebView webview;
            public RendererChromeClient(HybridWebViewRenderer parent, HybridWebView wv)
            {
                webview = wv;
                parentWV = parent;
            }

            public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);

                // Progress is forwarded only when the view and its current URL exist, and
                // newProgress runs from 0 to 100 as the page loads.
                if (view != null && view.Url != null)
                {
                    webview?._LoadingPage(view.Url, newProgress);
                }
            }
        }
    }

}
