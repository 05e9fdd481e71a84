using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace QuadaFen.Droid.Controls
{
    /// <summary>
    /// This is a plain page renderer that adds no behaviour beyond the base class.
    /// </summary>
    public class ContentPageNoBackRenderer : PageRenderer
    {
        public ContentPageNoBackRenderer(Context context) : base(context)
        {
        }
    }
}
