/*
 * Makes an image reload its current Source whenever ThemeService sends the "ThemeChanged" message,
 * so the image is resolved again under the new theme.
 */
using QuadaFen.Services;
using System;
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class ImageTheme : Image
    {
        public ImageTheme()
        {
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                var temppath = this.Source;
                // Setting a bindable property to the value it already holds raises no change.
                // Switching briefly to another source and then back forces a real change, so the
                // image is reloaded.
                this.Source = "global_cloud";
                this.Source = temppath;
            });
        }
    }
}
