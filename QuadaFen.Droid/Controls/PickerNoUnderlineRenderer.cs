/*
 * Registers an Android renderer for PickerNoUnderline that removes the native underline by
 * replacing the picker's background each time an element is attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.PickerNoUnderline), typeof(QuadaFen.Droid.Controls.PickerNoUnderlineRenderer))]
namespace QuadaFen.Droid.Controls
{
    class PickerNoUnderlineRenderer: PickerRenderer
    {
        public PickerNoUnderlineRenderer(Context context) : base(context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            // The base call creates the native control, so it must run before Control is read
            // below.
            base.OnElementChanged(e);

            // Control is null when no native view exists; the background is then left alone.
            if (this.Control != null)
            {
                // Clearing the background removes the underline drawable. The transparent colour
                // then sets an explicit empty background.
                this.Control.Background = null;
                this.Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }

    }
}
