/*
 * Declares a WebView subclass with one extra two-way bindable string property, CustomHeaderValue,
 * which defaults to null and has no behavior of its own in this class.
 */
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class CustomHeaderWebView : WebView
    {
        public static readonly BindableProperty CustomHeaderValueProperty =
        BindableProperty.Create(nameof(CustomHeaderValue), typeof(string), typeof(CustomHeaderWebView), default(string), BindingMode.TwoWay);

        public string CustomHeaderValue
        {
            get { return (string)GetValue(CustomHeaderValueProperty); }
            set { SetValue(CustomHeaderValueProperty, value); }
        }
    }
}
