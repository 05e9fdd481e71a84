/*
 * Android renderer for the EditorNoUnderline control. After the base editor renderer builds its
 * native view, it paints that view's background transparent, which removes the default underline
 * the background draws.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.EditorNoUnderline), typeof(QuadaFen.Droid.Controls.EditorNoUnderlineRenderer))]
namespace QuadaFen.Droid.Controls
{
    class EditorNoUnderlineRenderer : EditorRenderer
    {
        public EditorNoUnderlineRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
                this.Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }
    }
}
