// Part of the host: stands in for the Xamarin.Forms Android platform (Forms.Init): the platform
// services that Device uses (main thread, timers, named sizes, assemblies), the device's screen
// (Device.Info) and the system resources that Application asks DependencyService for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Host
{
    public class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public HostPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>The app's code branches on Android, the platform this host stands in for.</summary>
        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            loop.After(interval, () =>
            {
                if (callback())
                    StartTimer(interval, callback);
            });
        }

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sb = new StringBuilder();
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>Android's sizes (sp) for the named font sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[phone] Device.OpenUri " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>Nothing is drawn, so a view has no size of its own.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>
    /// Nothing is drawn, so animations are off (as with the phone's animator off): Xamarin.Forms
    /// then takes each animation to its end at once.
    /// </summary>
    public class HostTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>A phone's screen: 1080 x 2340 pixels at density 3 (360 x 780).</summary>
    public class HostDeviceInfo : DeviceInfo
    {
        public const double Density = 3;
        public const double Width = 1080;
        public const double Height = 2340;

        public override Size PixelScreenSize { get; } = new Size(Width, Height);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / Density, PixelScreenSize.Height / Density);

        public override double ScalingFactor => Density;
    }

    public class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>The styles Xamarin.Forms' platforms define (Device.Styles.*).</summary>
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                dictionary[key] = new Style(typeof(Label));
            return dictionary;
        }
    }
}
