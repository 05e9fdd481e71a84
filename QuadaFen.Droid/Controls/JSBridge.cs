/*
 * Object that HybridWebViewRenderer exposes to page JavaScript. Script calls CurrentPage with a
 * string, which is handed to the attached HybridWebView's InvokeAction. The renderer is held
 * through a weak reference, so the bridge does not keep it alive. Once the renderer is collected,
 * calls are ignored.
 */
using System;

using Android.Webkit;
using Android.Runtime;
using Android.OS;
using Android.Annotation;
using Android.Graphics;
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Provider;
using Android.Views.Accessibility;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using xForms = Xamarin.Forms.Forms;
using android = Android.App;

using Java.IO;
using Java.Interop;
using static Android.Provider.Settings;
using Java.Lang;
using Xamarin.Forms.Internals;

using Xamarin.Essentials;
using QuadaFen.Util;
using QuadaFen.Views;
using QuadaFen.Controls;

namespace QuadaFen.Droid.Controls
{
    public class JSBridge : Java.Lang.Object
	{
		readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

		public JSBridge(HybridWebViewRenderer hybridRenderer)
		{
			hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
		}

		/// <summary>
		/// JavascriptInterface makes the method callable from script, and Export gives it the Java
		/// name CurrentPage that script uses.
		/// </summary>
		[JavascriptInterface]
		[Export("CurrentPage")]
		public void CurrentPage(string data)
		{
			if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
			{
				((HybridWebView)hybridRenderer.Element).InvokeAction(data);

            }
		}
	}
}
