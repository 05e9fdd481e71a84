// Stands in for Xamarin.Essentials.DeviceDisplay and DisplayInfo of the Xamarin.Essentials library:
// the screen, as the running Xamarin.Forms platform reports it (Device.Info.PixelScreenSize).
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Device.Info.PixelScreenSize.Width);
    }

    public readonly struct DisplayInfo
    {
        internal DisplayInfo(double width)
        {
            Width = width;
        }

        /// <summary>In pixels.</summary>
        public double Width { get; }
    }
}
