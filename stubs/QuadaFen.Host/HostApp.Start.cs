// Part of the host: stands in for the Android head's start (MainActivity.OnCreate): logging, the
// platform services, the push service, the screen size, the local web server of the legal pages,
// then the app itself; and for the portal the phone reaches over the network (the stand-in server).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JiguangPush;
using QuadaFen.Api;
using QuadaFen.Consts;
using QuadaFen.PlatformServices;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;

namespace QuadaFen.Host
{
    public partial class HostApp
    {
        IDisposable server;

        /// <summary>The push service the app uses (alias, tags, badge).</summary>
        public PushStandIn Push { get; private set; }

        /// <summary>The phone's theme settings as the app set them.</summary>
        public OSThemeStandIn Theme { get; } = new OSThemeStandIn();

        /// <summary>The stand-in server's address (QUADAFEN_SERVER, or the one started in this process).</summary>
        public Uri ServerAddress { get; private set; }

        /// <summary>The real app (QuadaFen.App).</summary>
        public App App { get; private set; }

        /// <summary>
        /// Starts the phone: the platform, the stand-in server (unless QUADAFEN_SERVER names a
        /// running one), the app's services and the app, and waits for its start to settle.
        /// </summary>
        public static HostApp Start()
        {
            var host = new HostApp();
            host.StartPlatform();
            host.StartServer();
            host.Loop.Invoke(host.StartApp);
            host.Settle();
            return host;
        }

        void StartServer()
        {
            var running = Environment.GetEnvironmentVariable("QUADAFEN_SERVER");
            if (!string.IsNullOrEmpty(running))
            {
                ServerAddress = new Uri(running);
            }
            else
            {
                // The stand-in server, started in this process on a free loopback port.
                var portal = PortalServer.Server.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
                server = portal;
                ServerAddress = new Uri(PortalServer.Server.Address(portal));
            }

            Web.ServerAddress = ServerAddress;
            foreach (var host in new[] { Config.HostProd, Config.HostQa, Config.HostDev, Config.SSOHostProd, Config.SSOHostQa, Config.SSOHostDev, new Uri(Config.EShopUrl).Host })
                Web.ServerHosts.Add(host);
            // Paths the server serves under another of the app's host names than the portal's.
            foreach (var url in new[] { Config.LoginHtml, Config.LogoutHtml, Config.ProcessHtml, Config.EShopUrl })
            {
                var uri = new Uri(url);
                Web.AppHosts.Add(("/" + uri.Segments[1], uri.Host));
            }
            Web.AppHosts.Add(("/", Config.Host));
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>MainActivity.OnCreate and LoadApplication, on the main thread.</summary>
        void StartApp()
        {
            // Android's LocalApplicationData is the app's files folder: the logs and the debug
            // menu's "Share Logs" zip go there, under QUADAFEN_DATA.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Xamarin.Essentials.FileSystem.AppDataDirectory);
            var nlogConfig = Path.Combine(AppContext.BaseDirectory, "assets", "NLog.config");
            if (File.Exists(nlogConfig))
                new LogService().Initialize(nlogConfig);
            Logger.o.Info("Host OnCreate");

            Rg.Plugins.Popup.Popup.Init(this);

            // The Android head's services (its [assembly: Dependency] registrations).
            DependencyService.RegisterSingleton<IVersionService>(new VersionStandIn());
            DependencyService.RegisterSingleton<IOSThemeService>(Theme);
            var cookies = new CookieStandIn(Web.Cookies);
            DependencyService.RegisterSingleton<ICookieSaver>(cookies);
            DependencyService.RegisterSingleton<IHybridCookieSaver>(cookies);
            DependencyService.RegisterSingleton<IVersionUpdate>(new VersionUpdateStandIn());
            DependencyService.RegisterSingleton<ICloseAppService>(new CloseAppStandIn(this));
            DependencyService.RegisterSingleton<IExternalFilesStorage>(new ExternalFilesStandIn());
            DependencyService.RegisterSingleton<ICompressImage>(new CompressImageStandIn());
            // Android's cookie store keeps its cookies across starts.
            cookies.LoadHttpCookies();
            Web.PageLoaded = (view, url) =>
            {
                // The app's WebView renderers report the page's loading progress.
                (view as Controls.WebViewSaveCookie)?._LoadingPage(url, 100);
                if (view is Controls.HybridWebView hybrid)
                {
                    hybrid._LoadingPage(url, 100);
                    // The page's script tells the Android bridge (jsObj.CurrentPage, on a thread
                    // of the WebView's) which page it is; a page names that as "var bridgeCurrentPage".
                    // The script runs while the page loads, so the call is made before Navigated.
                    var bridge = Web.Find(view).Evaluate("bridgeCurrentPage");
                    if (bridge != "null")
                        System.Threading.Tasks.Task.Run(() => hybrid.InvokeAction(Newtonsoft.Json.Linq.JToken.Parse(bridge).ToString())).Wait();
                }
            };

            Push = new PushStandIn(Loop);
            JPush.Service = Push;
            Push.Init(JiguangEventsHandler.I);
            // Push starts only after the policy has been accepted, as in MainActivity.
            if (AuthService.IsPolicyAccept)
                JPush.Service.StartService();

            App.ScreenWidth = (HostDeviceInfo.Width - 0.5) / HostDeviceInfo.Density;
            App.ScreenHeight = (HostDeviceInfo.Height - 0.5) / HostDeviceInfo.Density;

            // The legal pages' local web server, on a loopback port of the phone.
            Config.LocalUrl = $"http://127.0.0.1:{FreePort()}/";
            WebServer.Start();
            // Until a sign-in names the API's address, the app's API client goes to the portal at
            // the server's address.
            ApiHelper.CurrentBaseUrl = Web.ToServer(new Uri(Config.BaseUrl)).ToString().TrimEnd('/');

            App = new App();
            LoadApplication(App);
            App.SendStart();
        }

        /// <summary>Host commands that reach the app's own parts.</summary>
        bool DoAppCommand(string command, string rest)
        {
            switch (command)
            {
                case "push":
                    Push.Open(rest);
                    // Opening a notification brings the app to the front.
                    if (!App.IsAwake)
                        App.SendResume();
                    return true;
                case "network":
                    Network.Switch(rest == "on");
                    return true;
                default:
                    return false;
            }
        }

        void StopApp()
        {
            try
            {
                WebServer.Stop();
            }
            catch (Exception)
            {
            }
            server?.Dispose();
        }
    }
}
