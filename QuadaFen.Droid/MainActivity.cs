/*
 * Android entry activity for the Xamarin.Forms app. OnCreate runs in a fixed order: logging,
 * theme, platform libraries, orientation messages, push service, screen size, local web server,
 * and finally the Forms App. Push is started only after the policy has been accepted. Unhandled
 * and unobserved exceptions are written to a crash file and logged. The base context pins font
 * scale to 1.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using JPush = CN.Jpush.Android.Api.JPushInterface;
using JiguangPushAndroid;
using Rg.Plugins.Popup;
using QuadaFen.Services;
using Android.Util;
using System.Diagnostics;
using System.Threading.Tasks;
using QuadaFen.Util;
using System;
using System.IO;
using Android.Views;

namespace QuadaFen.Droid
{
    /// <summary>
    /// Locked to portrait. It handles the listed configuration changes itself instead of being
    /// recreated. The intent filter lets browsable links with the eserviceec scheme open this
    /// activity.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/icon", RoundIcon = "@mipmap/icon_round", Theme = "@style/splashscreen", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "eserviceec")]
    public class MainActivity : FormsAppCompatActivity
    {
        JiguangAndroidService jiguangService;
        App theApp;
        protected override void OnCreate(Bundle savedInstanceState)
        {

            // Logging is set up first so that every later step, including the lifecycle logs, can
            // write to it.
            InitializeNLog();
            Logger.o.Info("Android OnCreate");

            // The launch theme is the splash screen. It is swapped for MainTheme before
            // base.OnCreate builds the layout.
            Window.RequestFeature(WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            string strURLData = Intent?.Data?.EncodedAuthority;

            // Both handlers are static, and both end in LogUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Popup, Essentials and Forms must be initialized before LoadApplication.
            Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The media player page switches orientation through these two messages.
            MessagingCenter.Subscribe<Views.ServiceManualMediaAndroidPlayerPage>(this, "setLandscape", sender =>
            {
                RequestedOrientation = ScreenOrientation.Landscape;//设置屏幕为横屏模式
            });

            MessagingCenter.Subscribe<Views.ServiceManualMediaAndroidPlayerPage>(this, "setPortrait", sender =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;//设置屏幕为竖屏模式
            });

            JPush.SetDebugMode(true);
            jiguangService = new JiguangPushAndroid.JiguangAndroidService();
            // Init must come before the StartService call below, because Init is what sets
            // JPush.Service.
            jiguangService.Init(this, JiguangEventsHandler.I);

            if (AuthService.IsPolicyAccept)
            {
                JiguangPush.JPush.Service.StartService();
            }

            DisplayMetrics dm = Resources.DisplayMetrics;
            int w = dm.WidthPixels;
            int h = dm.HeightPixels;
            float density = dm.Density;
            // Converts pixels to density-independent units. For example, a width of 1080 pixels at
            // density 3 gives 1079.5 / 3 ≈ 359.83.
            App.ScreenWidth = (double)((w - 0.5f) / density);
            App.ScreenHeight = (double)((h - 0.5f) / density);

            // The Terms of Use and Privacy Notice pages are served by the app itself, on this device.
            QuadaFen.Consts.Config.LocalUrl = "http://127.0.0.1:8089/";
            // The server is started before the App loads, so the local pages can be reached from
            // the first screen.
            WebServer.Start();

            theApp = new App();
            LoadApplication(theApp);
        }

        // The lifecycle overrides only log the event, then defer to the base class.
        protected override void OnStart()
        {
            Logger.o.Info("Android OnStart");
            base.OnStart();
        }

        protected override void OnRestart()
        {
            Logger.o.Info("Android OnRestart");
            base.OnRestart();
        }

        protected override void OnPause()
        {
            Logger.o.Info("Android OnPause");
            base.OnPause();
        }

        protected override void OnStop()
        {
            Logger.o.Info("Android OnStop");
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Logger.o.Info("Android OnDestroy");
            base.OnDestroy();
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Each handler wraps the exception with a message naming its source.
            LogUnhandledException(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is cast with as, so a non-Exception object becomes a null inner
            // exception.
            LogUnhandledException(new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        static string GetCrashLogPath()
        {
            // Resolves to logs/Fatal.log under the app's local application data folder.
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "logs", "Fatal.log");
        }
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                var path = GetCrashLogPath();
                // WriteAllText replaces the file, so it holds only the latest crash.
                var errorMessage = string.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception.ToString());
                // If this write throws, the Fatal log and the logger shutdown after it are
                // skipped.
                File.WriteAllText(path, errorMessage);
                Logger.o.Fatal(exception, "The App Crashed.");
                // Shutting down the logger factory flushes pending log output before the process
                // goes down.
                Logger.Factory.Shutdown();
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Passes the result to Xamarin.Essentials so its pending permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void InitializeNLog()
        {
            var config = new LogService();
            // Loads the NLog configuration from the app's assets.
            config.Initialize("assets/NLog.config");
            Logger.Factory.AutoShutdown = true;
        }

        protected override void AttachBaseContext(Context context)
        {
            // The configuration is reset to defaults with font scale 1, so text in the activity
            // does not follow the system font size setting.
            Android.Content.Res.Configuration configuration = new Android.Content.Res.Configuration();
            configuration.SetToDefaults();
            configuration.FontScale = 1f; //1为适应手机的默认设置，如果想要字体变大变小，可以改变该数值。

            Context newContext = context.CreateConfigurationContext(configuration);
            base.AttachBaseContext(newContext);
        }
    }
}
