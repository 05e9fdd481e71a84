/*
 * Registers a renderer for ContentPageNoBack that adds nothing beyond the standard Android page
 * renderer, passing its context through.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(QuadaFen.Controls.ContentPageNoBack), typeof(QuadaFen.Droid.Controls.ContentPageNoBackRenderer))]
namespace QuadaFen.Droid.Controls
{
    public class ContentPageNoBackRenderer : PageRenderer
    {
        public ContentPageNoBackRenderer(Context context) : base(context)
        {
        }
    }
}
