/*
 * Android renderer for EntryNoUnderline. After the base renderer sets up the native text field, it
 * makes that field's background transparent, removing the default underline but keeping the
 * cursor.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.EntryNoUnderline), typeof(QuadaFen.Droid.Controls.EntryNoUnderlineRenderer))]
namespace QuadaFen.Droid.Controls
{
    class EntryNoUnderlineRenderer : EntryRenderer
    {
        public EntryNoUnderlineRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
                this.Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }
    }
}
