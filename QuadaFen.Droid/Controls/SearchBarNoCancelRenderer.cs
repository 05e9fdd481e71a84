/*
 * Makes the Android search view behind SearchBarNoCancel transparent and tints its magnifier icon
 * grey. Both changes are made after the base renderer has set up the native control.
 */
using Android.Content;
using Android.Graphics;
using QuadaFen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuadaFen.Controls.SearchBarNoCancel), typeof(QuadaFen.Droid.Controls.SearchBarNoCancelRenderer))]
namespace QuadaFen.Droid.Controls
{
    public class SearchBarNoCancelRenderer : SearchBarRenderer
    {
        private Context _context;

        public SearchBarNoCancelRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

			//https://stackoverflow.com/questions/33037737/clearing-background-of-androids-searchview  
			var control = Control;
			// Control is null when no native view was created, and in that case the styling is
			// skipped.
			if (control != null)
			{
				Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

				//https://itnext.io/set-searchview-magnify-icon-and-colour-in-android-cf22bd454010 magnify color
				var searchView = Control;
				// The magnifier icon is looked up by its framework resource name, and
				// GetIdentifier returns 0 when that name does not exist.
				var id = searchView.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
				// Only a found id leads to the icon lookup, where SrcIn swaps the image's colours
				// for #818385 but keeps its transparency.
				if (id > 0)
				{
					(searchView.FindViewById(id) as Android.Widget.ImageView)
						.SetColorFilter(Xamarin.Forms.Color.FromHex("#818385").ToAndroid(), PorterDuff.Mode.SrcIn);
				}
			}
		}
    }
}
