/*
 * Android renderer for the EntryBorder control. Once the base entry renderer has its native text
 * field, it hides the text cursor and clears the background, which drops the platform underline.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.EntryBorder), typeof(QuadaFen.Droid.Controls.EntryBorderRenderer))]
namespace QuadaFen.Droid.Controls
{
    class EntryBorderRenderer : EntryRenderer
    {
        public EntryBorderRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Both changes need the native view, so nothing is done while Control is null.
            if (Control != null)
            {
                Control.SetCursorVisible(false);
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
