// Stands in for Xamarin.Essentials.DeviceInfo, DevicePlatform and DeviceIdiom of the
// Xamarin.Essentials library: which platform and kind of device the app runs on, as the running
// Xamarin.Forms platform reports them (Device.RuntimePlatform, Device.Idiom).
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => new DevicePlatform(Device.RuntimePlatform);

        public static DeviceIdiom Idiom => new DeviceIdiom(Device.Idiom.ToString());
    }

    /// <summary>
    /// Offers only iOS and, lacking the library's ToString override, prints the type name rather
    /// than the platform name.
    /// </summary>
    public readonly struct DevicePlatform
    {
        readonly string devicePlatform;

        internal DevicePlatform(string devicePlatform)
        {
            this.devicePlatform = devicePlatform;
        }

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is DevicePlatform other && devicePlatform == other.devicePlatform;

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();
    }

    /// <summary>
    /// Likewise offers only Tablet, with no ToString that gives the idiom's name.
    /// </summary>
    public readonly struct DeviceIdiom
    {
        readonly string deviceIdiom;

        internal DeviceIdiom(string deviceIdiom)
        {
            this.deviceIdiom = deviceIdiom;
        }

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is DeviceIdiom other && deviceIdiom == other.deviceIdiom;

        public override int GetHashCode() => deviceIdiom == null ? 0 : deviceIdiom.GetHashCode();
    }
}
