// Part of the host: stands in for the Android head's services that the shared app asks
// DependencyService for (QuadaFen.Droid/PlatformServices, Util/CookieSaver.cs,
// Util/HybridCookieSaver.cs) and for its push service (JiguangPushAndroid/JiguangAndroidService.cs
// over the JPush SDK). Each does what its Android twin does that makes sense off a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using JiguangPush;
using Newtonsoft.Json;
using QuadaFen.Api;
using QuadaFen.PlatformServices;
using QuadaFen.Services;
using QuadaFen.Util;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Host
{
    /// <summary>The folder of the phone's app storage: QUADAFEN_DATA, as the Xamarin.Essentials stand-in reads it.</summary>
    static class DataFolder
    {
        public static string Get()
        {
            var folder = Environment.GetEnvironmentVariable("QUADAFEN_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuadaFen");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>The app's version: the version of the app's assembly.</summary>
    class VersionStandIn : IVersionService
    {
        public string GetVersion() => typeof(App).Assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// The phone's theme: a phone with a system dark theme (Android 10 and later) whose system
    /// theme is light. The app's choice and the status bar colour are kept.
    /// </summary>
    public class OSThemeStandIn : IOSThemeService
    {
        public ThemeService.Mode AppTheme { get; private set; } = ThemeService.Mode.System;

        public Color StatusBarColor { get; private set; }

        public bool IsDarkModeSupported() => true;

        public ThemeService.Mode GetSystemTheme() => ThemeService.Mode.LightMode;

        public void SetAppTheme(ThemeService.Mode mode) => AppTheme = mode;

        public void SetStatusBarBackgroundColor(Color color) => StatusBarColor = color;
    }

    /// <summary>
    /// The phone's cookie store (Android's CookieManager), which the WebView stand-in uses: save
    /// writes it to the app's storage, load reads it back, clear empties it.
    /// </summary>
    class CookieStandIn : ICookieSaver, IHybridCookieSaver
    {
        readonly CookieContainer cookies;
        readonly string file = Path.Combine(DataFolder.Get(), "cookies.json");

        public CookieStandIn(CookieContainer cookies)
        {
            this.cookies = cookies;
        }

        public void SaveHttpCookies()
        {
            var kept = cookies.GetAllCookies().Where(c => !c.Expired)
                .Select(c => new StoredCookie { Name = c.Name, Value = c.Value, Domain = c.Domain, Path = c.Path, Expires = c.Expires, Secure = c.Secure, HttpOnly = c.HttpOnly });
            File.WriteAllText(file, JsonConvert.SerializeObject(kept));
        }

        public void LoadHttpCookies()
        {
            if (File.Exists(file))
                foreach (var c in JsonConvert.DeserializeObject<List<StoredCookie>>(File.ReadAllText(file)))
                    cookies.Add(new Cookie(c.Name, c.Value, c.Path, c.Domain) { Expires = c.Expires, Secure = c.Secure, HttpOnly = c.HttpOnly });
        }

        class StoredCookie
        {
            public string Name, Value, Domain, Path;
            public DateTime Expires;
            public bool Secure, HttpOnly;
        }

        public void ClearHttpCookies()
        {
            foreach (Cookie cookie in cookies.GetAllCookies())
                cookie.Expired = true;
            SaveHttpCookies();
        }
    }

    /// <summary>Hands the update link to the phone to open.</summary>
    class VersionUpdateStandIn : IVersionUpdate
    {
        public void VersionUpdated(string appUrl)
        {
            Launcher.OpenAsync(new Uri(appUrl));
        }
    }

    /// <summary>Ends the app at once: the host stops.</summary>
    class CloseAppStandIn : ICloseAppService
    {
        readonly HostApp host;

        public CloseAppStandIn(HostApp host)
        {
            this.host = host;
        }

        public void CloseApp()
        {
            Console.WriteLine("[phone] the app closed itself");
            host.Close();
        }
    }

    /// <summary>
    /// The phone's downloads, as on Android 10 and later: a file goes into the Downloads
    /// collection (here the Download folder of the app's storage) under its name; the path is not used.
    /// </summary>
    class ExternalFilesStandIn : IExternalFilesStorage
    {
        public string GetExternalFolder(string type) => "";

        public async Task<bool> DownloadFileAsync(Uri uri, string fileName, string path)
        {
            var token = await ApiHelper.GetToken();
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var bytes = await client.GetByteArrayAsync(uri);
                    var folder = Path.Combine(DataFolder.Get(), "Download");
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, fileName), bytes);
                }
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
                return false;
            }
            return true;
        }
    }

    /// <summary>Scales images without filtering and encodes them as JPEG, as the Android version.</summary>
    class CompressImageStandIn : ICompressImage
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height) => Resize(imageData, b => ((int)width, (int)height), 100);

        public byte[] ResizeImage(byte[] imageData, float compressRatio) => ResizeImage(imageData, compressRatio, 100);

        public byte[] ResizeImage(byte[] imageData, float compressRatio, int compressQuality) =>
            Resize(imageData, b => ((int)(b.Width * compressRatio / 100f), (int)(b.Height * compressRatio / 100f)), compressQuality);

        /// <summary>The longer side becomes at most resizeTo, keeping the aspect ratio.</summary>
        public byte[] ResizeImage(byte[] imageData, int resizeTo, int compressQuality) => Resize(imageData, b =>
        {
            if (b.Height > b.Width)
                return b.Height > resizeTo ? (b.Width * resizeTo / b.Height, resizeTo) : (b.Width, b.Height);
            return b.Width > resizeTo ? (resizeTo, b.Height * resizeTo / b.Width) : (b.Width, b.Height);
        }, compressQuality);

        static byte[] Resize(byte[] imageData, Func<SKBitmap, (int Width, int Height)> size, int quality)
        {
            using (var original = SKBitmap.Decode(imageData))
            {
                var (width, height) = size(original);
                using (var resized = original.Resize(new SKImageInfo(width, height), SKFilterQuality.None))
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                    return data.ToArray();
            }
        }
    }

    /// <summary>
    /// The push service (the JPush SDK under JiguangAndroidService): it keeps the alias, tags and
    /// badge the app sets and answers each request through the app's IJiguangEvents, as the SDK's
    /// receiver does. A message "pushed" to the phone reaches the app as an opened notification.
    /// </summary>
    public class PushStandIn : IJiguangServicePlatformPrototype
    {
        readonly MainLoop loop;
        IJiguangEvents events;
        int sequence;

        public PushStandIn(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool Started { get; private set; }
        public string RegistrationId { get; private set; } = "";
        public string Alias { get; private set; }
        public List<string> Tags { get; } = new List<string>();
        public int Badge { get; private set; }

        public void Init(IJiguangEvents callerEventsHandler) => events = callerEventsHandler;

        public void StartService()
        {
            Started = true;
            if (RegistrationId.Length == 0)
            {
                RegistrationId = Guid.NewGuid().ToString("N");
                Report(e => e.OnRegister(RegistrationId));
            }
        }

        int Next()
        {
            sequence++;
            if (sequence >= int.MaxValue)
                sequence = 0;
            return sequence;
        }

        /// <summary>The SDK answers later, on the main thread (the receiver's).</summary>
        void Report(Action<IJiguangEvents> answer)
        {
            if (events != null)
                loop.Post(() => answer(events));
        }

        int AliasRequest(string alias, bool change)
        {
            int seq = Next();
            if (change)
                Alias = alias;
            Report(e => e.OnAliasResult(0, Alias, seq));
            return seq;
        }

        int TagRequest(Action change)
        {
            int seq = Next();
            change();
            var tags = Tags.ToArray();
            Report(e => e.OnTagResult(0, tags, seq));
            return seq;
        }

        public int SetAlias(string alias) => AliasRequest(alias, true);
        public int DeleteAlias() => AliasRequest(null, true);
        public int GetAlias() => AliasRequest(null, false);
        public int SetTags(string[] tags) => TagRequest(() => { Tags.Clear(); Tags.AddRange(tags); });
        public int AddTags(string[] tags) => TagRequest(() => Tags.AddRange(tags.Except(Tags).ToList()));
        public int DeleteTags(string[] tags) => TagRequest(() => Tags.RemoveAll(tags.Contains));
        public int CleanTags() => TagRequest(Tags.Clear);
        public int GetAllTags() => TagRequest(() => { });
        public string GetRegistrationID() => RegistrationId;

        public bool SetBadge(int badgeNumber)
        {
            Badge = badgeNumber;
            return true;
        }

        public void ClearAppIconBadge() => Badge = 0;

        public void ClearAllNotifications()
        {
        }

        /// <summary>Notifications are allowed on this phone, unless the setting QUADAFEN_NOTIFICATIONS is 0 (the user turned them off).</summary>
        public Task<bool> HasPermission() => Task.FromResult(Environment.GetEnvironmentVariable("QUADAFEN_NOTIFICATIONS") != "0");

        /// <summary>
        /// The user opens a notification: {"title": …, "body": …, "extras": {…}} reaches the app
        /// as PushMessageReceiver hands it on (OnMessageOpened, badge 0).
        /// </summary>
        public void Open(string json)
        {
            if (!Started)
                throw new InvalidOperationException("the push service has not been started (the policy is not accepted)");
            var message = JsonConvert.DeserializeObject<PushMessage>(json);
            events.OnMessageOpened(message.Title, message.Body, 0, message.Extras ?? new Dictionary<string, string>());
        }

        class PushMessage
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public Dictionary<string, string> Extras { get; set; }
        }
    }
}
