/*
 * Shows the real-time overview screen. It hosts a hybrid web view of the report map and draws a
 * working-rate gauge on a Skia canvas above it. OnAppearing loads the map URL once, using a JSON
 * query built from the filter view model. It also starts a 33 ms timer that redraws the gauge and
 * swaps the web view to the search page and then back to a filtered map. The timer reads flags set
 * by MessagingCenter messages and by the navigation handlers. It keeps running until
 * OnDisappearing clears pageIsActive.
 */
using Newtonsoft.Json;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuadaFen.Controls.HybridWebView;
using static Xamarin.Essentials.Permissions;
using Config = QuadaFen.Consts.Config;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealTimeDataOverviewPage : ContentPageNoBack
    {
        /// <summary>
        /// Supplies WorkingRate, WorkingRateDec and the equipment filter values read by the gauge
        /// and by SetSearchString.
        /// </summary>
        private RealTimeDataOverviewViewModel _viewModel;
        /// <summary>
        /// Started on each OnAppearing and stopped by the timer tick that finds the page inactive.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Return value of the timer callback: while true the timer keeps firing, and once false
        /// the next tick ends it.
        /// </summary>
        private bool pageIsActive;
        /// <summary>
        /// Set after the first redraw that shows a non-"0%" rate, so that redraw runs only once per
        /// page instance.
        /// </summary>
        private bool WorkingRateUpdated;
        public int CurrentPageLevel { get; set; }
        /// <summary>
        /// Holds the serialized JSON query appended to the reportMap URL, rewritten on first load
        /// and by SetSearchString.
        /// </summary>
        public string searchString = "";
        /// <summary>
        /// Set by the "SetValue" message and polled and cleared by the timer.
        /// </summary>
        public bool isSearching = false;
        /// <summary>
        /// True until the first Navigated event closes the loading popup, and also gates the
        /// initial URL load in OnAppearing.
        /// </summary>
        public bool Init { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// Set by the timer's search branch, which tells the same or a later tick to load the
        /// filtered map.
        /// </summary>
        private bool requireNavi = false;
        public RealTimeDataOverviewPage(RealTimeDataOverviewViewModel realTimeDataOverviewViewModel)
        {
            Logger.o.Info("RealTimeDataOverviewPage()");
            Init = true;
            InitializeComponent();
            // Web content reports its current page name through this callback, and CurrentPage
            // reacts to "login".
            RealTimeDataOverviewWebView.RegisterAction(data => CurrentPage(data));
            BindingContext = _viewModel = realTimeDataOverviewViewModel;
            myCanvasView.PaintSurface += OnCanvasViewPaintSurface;

            // Subscribe to theme change event
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                // On hybrid webview theme change
                string oldUrl = ((UrlWebViewSource)RealTimeDataOverviewWebView.Source).Url;
                // Rebuilds the current URL through GetNewUrlv2 and reloads it so the web content
                // picks up the new theme.
                RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(oldUrl) };
                RealTimeDataOverviewWebView.Reload();

            });

            // The report page sends true here, and the timer then runs the search and re-filter
            // sequence.
            MessagingCenter.Subscribe<EquipmentReportPage, bool>(this, "SetValue", (sender, value) =>
            {
                isSearching = value;
            });

            // Hides the shell tab bar for this page.
            Shell.SetTabBarIsVisible(this, false);
        }
        private void OnSwiped(object sender, SwipeStartedEventArgs e)
        {
            Logger.o.Info("OnSwiped");
            Logger.o.Info(e.SwipeDirection);
        }

        /// <summary>
        /// Shows the swipe panel and hides the button that opens it.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            swipeView.IsVisible = true;
            openPanelBtn.IsVisible = false;
            swipeView.Close();
        }

        /// <summary>
        /// Once a swipe ends, hides the panel and shows the open button again.
        /// </summary>
        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            swipeView.IsVisible = false;
            openPanelBtn.IsVisible = true;
        }


        protected override async void OnAppearing()
        {
            // Registers the back-close hook while visible, and OnDisappearing clears it.
            AppShell.PageClosing = OnPageClosing;
            base.OnAppearing();
            // Records how deep this page sits in the navigation stack on each appearance.
            CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
            if (Init) 
            {
                // The refresh popup stays up until the first Navigated event closes it.
                await PopupH5Refreshing.DisplayAsync();
                // searchString starts as "", not null, so on first load it is replaced by a query
                // with Type 1 and empty lists.
                if(searchString != null)
                {
                    // Query to empty string
                    searchString = JsonConvert.SerializeObject(new { Type = 1, SerialNumberInputValue = new List<string>(), MachineTypeCheckBox = new List<string>(), MachineModelCheckBox = new List<string>(), DealerCheckBox = new List<string>() });
                }
                RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "reportMap" + "?query=" + searchString) };

                Logger.o.Info("LoadingWebView_Navigated: " + Utility.GetNewUrlv2(Config.BaseH5Url + "reportMap" + "?query=" + searchString));
                // On Android the web view is made visible right away, while on iOS that waits for
                // Navigated.
                if (Device.RuntimePlatform == Device.Android) 
                {
                    RealTimeDataOverviewWebView.IsVisible = true;
                }
            }

            // Start:033 RealTimeWorkingRate
            pageIsActive = true;
            stopwatch.Start();
            // Fires about 30 times a second on the UI thread, and each tick runs the branches
            // below in order.
            Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
            {
                

                // The gauge is invalidated once when the view model first reports a rate other
                // than "0%", e.g. "42%".
                if (_viewModel.WorkingRateDec != "0%" && !WorkingRateUpdated)
                {
                    myCanvasView.InvalidateSurface();
                    WorkingRateUpdated = !WorkingRateUpdated;
                }

                // Loads the search page. The requireNavi branch below then runs in the same tick
                // and replaces the source with the filtered map URL.
                if (isSearching) 
                {
                    myCanvasView.InvalidateSurface();

                    RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl($"{Config.BaseH5Url}/search") };
                    isSearching = false;
                    requireNavi = true;
                }

                if (requireNavi)
                {
                    // Rebuilds searchString from the current filter values before building the
                    // URL.
                    SetSearchString();
                    Logger.o.Info("SearchString: " + searchString);
                    RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/reportMap" + "?query=" + searchString) };
                    RealTimeDataOverviewWebView.IsVisible = true;
                    requireNavi = false;
                }

                if (!pageIsActive)
                {
                    stopwatch.Stop();
                }

                // Returning false ends the timer, so a tick after OnDisappearing stops it.
                return pageIsActive;
            });
            // End:033 RealTimeWorkingRate
        }

        protected override void OnDisappearing()
        {
           // Clearing the hook stops OnPageClosing from answering for this page once it is hidden.
           AppShell.PageClosing = null;
           IsBackGestureAllowed = false;
           pageIsActive = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Answers the shell's close request through the waiter: true after stepping the web view
        /// back, false otherwise.
        /// </summary>
        private async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
        {
            Logger.o.Info("RealTimeDataOverview OnPageClosing");
            bool potentiallyCancel = false;

            // CanGoBack as written returns false, so this branch does not run and the waiter gets
            // false.
            if (await CanGoBack())
            {
                // User prefers app navigation
                RealTimeDataOverviewWebView.GoBack();
                potentiallyCancel = true;
            }

            shouldCancelWaiter.SetResult(potentiallyCancel);
        }

        /// <summary>
        /// Draws a white ring, a coloured arc over it sized by WorkingRate, the rate text just
        /// above centre and the localized label just below.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SKPaint strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#FFFFFF"),
                IsAntialias = true,
                StrokeWidth = 15
            };
            string circleColorHex = "#003B83";
            string textColorHex = "#004181";

            // Dark theme swaps in lighter blues for the arc and text.
            if (Utility.IsAppDarkTheme())
            {
                circleColorHex = "#3E8AF6";
                textColorHex = "#5384DC";
            }

            SKPaint circlePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(circleColorHex),
                StrokeWidth = 15,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round
            };

            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

            // The radius scales with the display width in pixels, e.g. a width of 1080 gives
            // 112.5.
            float radius = (float)(0.1041666641831398 * displayInfo.Width);

            float percentage = 0;
            float startAngle = -90;

            // WorkingRate is parsed in the current culture. If parsing fails, percentage stays 0
            // and the arc has no sweep.
            try
            {
                percentage = float.Parse(_viewModel.WorkingRate) / 100;
            }catch(Exception e)
            {

            }
            // E.g. WorkingRate "75" gives 0.75 and a 270° sweep, starting at -90°, the top of the
            // circle.
            float sweepAngle = 360 * percentage;

            float widthAdjust = strokePaint.StrokeWidth / 2;
            float halfwidth = info.Width / 2;
            float halfHeight = info.Height / 2;
            // The square is inset by half the stroke width so the stroke's outer edge lands on
            // radius. With width 1080 the half-side is 105 and the stroke spans 97.5 to 112.5.
            SKRect rect = new SKRect(halfwidth - radius + widthAdjust, halfHeight - radius + widthAdjust, halfwidth + radius - widthAdjust, halfHeight + radius - widthAdjust);

            // Draw Inner Circle MyCanvas
            float radius2 = (float)(0.0972222238779068 * displayInfo.Width);
            // With width 1080 this ring's radius is 105, so its 15-wide stroke covers the same
            // band as the arc drawn after it on top.
            canvas.DrawCircle(info.Width / 2, info.Height / 2, radius2, strokePaint);

            // Draw Outer Arc
            canvas.DrawArc(rect, startAngle, sweepAngle, false, circlePaint);

            // Draw Text 1
            double fontSize = displayInfo.Width * 0.04;
            // Fallback text used when WorkingRateDec is null.
            string text = "0.0%";

            // Create a paint object to set the text properties
            SKPaint paint = new SKPaint
            {
                Color = SKColor.Parse(textColorHex),
                IsAntialias = true,
                TextSize = (float)fontSize,
                StrokeWidth = 50
            };

            // Disposes the paint after drawing this text.
            using (paint)
            {
                if (_viewModel.WorkingRateDec != null)
                {
                    text = _viewModel.WorkingRateDec;
                }
                Logger.o.Info(text);
                // Measure the width of the text
                float textWidth = paint.MeasureText(text);

                // Calculate the x & y position of the text
                float x = halfwidth - textWidth / 2;
                // The baseline sits half a text height below centre, moved up 20, which places the
                // rate above the label line.
                float y = halfHeight + paint.TextSize / 2 - 20;

                // Draw the text
                canvas.DrawText(text, x, y, paint);
            }


            // Draw Text 2
            string text2 = AppResources.WorkingRate;
            // Picks a system typeface that has a glyph for the label's first character, so
            // localized scripts render.
            SKTypeface typeface = SKFontManager.Default.MatchCharacter(text2[0]);

            SKPaint paint2 = new SKPaint
            {
                Color = SKColor.Parse(textColorHex),
                IsAntialias = true,
                TextSize = (float)(displayInfo.Width * 0.025),
                StrokeWidth = 10,
                Typeface = typeface
            };

            using (paint2)
            {
                // Measure the width of the text
                float textWidth = paint2.MeasureText(text2);

                // Calculate the x position of the text
                float x = halfwidth - textWidth / 2;
                // The baseline is moved 20 below centre, placing the label under the rate text.
                float y = halfHeight + paint2.TextSize / 2 + 20;

                // Draw the text
                canvas.DrawText(text2, x, y, paint2);
            }

            // Outer extent of the arc plus 5, floored at 65 and logged. E.g. 112.5 + 7.5 + 5 =
            // 125.
            var totalR = radius + widthAdjust + 5;
            if(totalR < 65)
            {
                totalR = 65;
            }
            Logger.o.Info("RealTimeDataPage.Radius + padding:" + totalR.ToString());
        }

        private async void RealTimeDataOverviewWebView_LoadingPage(object sender, WebViewLoadingEventArgs e)
        {
            // Back gestures are allowed only when CanGoBack says so, which as written is false.
            IsBackGestureAllowed = await CanGoBack();
        }

        private async Task<bool> CanGoBack()
        {
            bool result = false;

            return result;
        }

        private async void RealTimeDataOverviewWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Logger.o.Info("RealTimeDataOverview_Navigated");
            if (Init)
            {
                await PopupH5Refreshing.Close();
                Init = false;
            }
            // For an URL like "...?SerialNumber=ABC123" the text after the marker, "ABC123",
            // becomes the detail page's serial number.
            if (e.Url != null && e.Url.Contains("?SerialNumber"))
            {

                Logger.o.Info("Current Page is EquipmentDetail");
                string pattern = "?SerialNumber=";
                int position = e.Url.IndexOf(pattern);
                if (position != -1)
                {
                    string number = e.Url.Substring(position + pattern.Length);
                    await Shell.Current.Navigation.PushAsync(new EquipmentDetailTabbedPage(number));
                    // After the push, index Count-2 is the page that was on top before it, so that
                    // page leaves the stack beneath the detail page.
                    Shell.Current.Navigation.RemovePage(Shell.Current.Navigation.NavigationStack[Shell.Current.Navigation.NavigationStack.Count - 2]);
                }
            }
            // Any URL containing "search" triggers loading the map with the rebuilt filter query.
            if (e.Url != null && e.Url.Contains("search"))
            {
                SetSearchString();
                Logger.o.Info("SearchString: " + searchString);
                RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrlv2(Config.BaseH5Url + "/reportMap" + "?query=" + searchString) };
                RealTimeDataOverviewWebView.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                // The bare base URL is skipped, so only real pages go through the login and theme
                // handling.
                if (e.Url != Config.BaseH5Url + "/")
                {
                    if (Utility.IsLogin(e.Url))
                    {
                        Logger.o.Info("UsageDataWebView_Navigated.ISLOGIN?" + e.Url);
                        // After a login page loads, cookies are saved both globally and on this
                        // view before the plain reportMap is loaded.
                        DependencyService.Get<IHybridCookieSaver>(DependencyFetchTarget.GlobalInstance).SaveHttpCookies();
                        RealTimeDataOverviewWebView.SaveCookie();

                        await Task.Delay(2000); //when back to map earlier will have screen shift
                        RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Utility.GetNewUrl(Config.BaseH5Url + "reportMap") };

                        Logger.o.Info("LoadingWebView_Navigated" + Utility.GetNewUrl(Config.BaseH5Url + "reportMap"));
                    }
                    else
                    {
                        try
                        {
                            // Passes the app theme to the page's jsChangeAppTheme function, and
                            // exceptions are only logged.
                            if (Utility.IsAppDarkTheme()) 
                            {
                                RealTimeDataOverviewWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('dark')");
                            } 
                            else 
                            {
                                RealTimeDataOverviewWebView.EvaluateJavaScriptAsync("jsChangeAppTheme('light')");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.o.Error(ex.StackTrace);
                        }
                        // iOS shows the web view only after a non-login page has navigated.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            RealTimeDataOverviewWebView.IsVisible = true;
                        }
                       
                    }
                }
                
            }
            else
            {
                // A navigation with no URL hides the web view.
                RealTimeDataOverviewWebView.IsVisible = false;
            }
        }

        private async void RealTimeDataOverviewWebView__Navigating(object sender, WebNavigatingEventArgs e)
        {
            // An empty target URL is reported to the user as a connection error.
            if (string.IsNullOrEmpty(e.Url))
                await PopupToast.Display(AppResources.DefaultConnectionError);
        }
        private void CurrentPage(string currentPage)
        {
            // Runs only when the web page reports "login" and a login name is known, then loads
            // the H5 login query with {loginName} filled in.
            if (currentPage == "login" && !string.IsNullOrEmpty(AuthService.I.UserProfile.UserLoginName))
            {
                Logger.o.Info("RealTimeDataOverviewWebView_Navigated.CurrentPage.LoginPage");
                var loginfo = Config.H5LoadingQuery.Replace("{loginName}", AuthService.I.UserProfile.UserLoginName);
                // On Android the source change is marshalled onto the main thread.
                if (Device.RuntimePlatform == Device.Android) 
                {
		            Device.BeginInvokeOnMainThread(() => {
                        // "/#" is removed from the base URL before appending the login query.
                        RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                    });
                } 
                else 
                {
                    RealTimeDataOverviewWebView.Source = new UrlWebViewSource { Url = Config.BaseH5Url.Replace("/#", "") + loginfo };
                }
            }
        }

        /// <summary>
        /// Builds searchString from the filter view model. Comma lists become arrays and dates are
        /// converted.
        /// </summary>
        private void SetSearchString()
        {
            var ModelList = new List<string>();
            List<string> DealerList;
            // E.g. DealerId "12,34" becomes ["12","34"], and null or empty gives an empty list.
            if (_viewModel.equipmentFilterViewModel.DealerId != null && _viewModel.equipmentFilterViewModel.DealerId.Length > 0)
            {
                DealerList = _viewModel.equipmentFilterViewModel.DealerId.Split(',').ToList();
            }
            else
            {
                DealerList = new List<string>();
            }

            var machineModelNameList = new List<string>();
            Logger.o.Info(_viewModel.equipmentFilterViewModel.MachineModelName);
            if (_viewModel.equipmentFilterViewModel.MachineModelName != null && _viewModel.equipmentFilterViewModel.MachineModelName.Length > 0)
            {
                machineModelNameList = _viewModel.equipmentFilterViewModel.MachineModelName.Split(',').ToList();
            }

            Logger.o.Info("Parsing Date Start");
            string startDate = null;
            string endDate = null;

            // Warranty dates must match the current culture's short date plus long time pattern
            // exactly, or ParseExact throws. Matching values are rewritten as yyyy-MM-dd.
            string format = $"{CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern} {CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern}";

            if (_viewModel.equipmentFilterViewModel.WarrantyStartDate != null) { startDate = DateTime.ParseExact(_viewModel.equipmentFilterViewModel.WarrantyStartDate, format, null).ToString("yyyy-MM-dd"); }

            if (_viewModel.equipmentFilterViewModel.WarrantyEndDate != null) { endDate = DateTime.ParseExact(_viewModel.equipmentFilterViewModel.WarrantyEndDate, format, null).ToString("yyyy-MM-dd"); }

            Logger.o.Info("Parsing Date End");

            string totalHoursMin = null;
            string totalHoursMax = null;
            // Hours are sent only when at least one bound is non-zero. Then both are sent, e.g.
            // min 0 and max 500 give "0" and "500", and otherwise both stay null.
            if (_viewModel.equipmentFilterViewModel.TotalHoursMin != 0 || _viewModel.equipmentFilterViewModel.TotalHoursMax != 0)
            {
                totalHoursMin = _viewModel.equipmentFilterViewModel.TotalHoursMin.ToString();
                totalHoursMax = _viewModel.equipmentFilterViewModel.TotalHoursMax.ToString();
            }

            string contains = null;
            if (_viewModel.equipmentFilterViewModel.SerialNumber != null)
            {
                contains = _viewModel.equipmentFilterViewModel.SerialNumber;
            }

            // BrandCodeCheckBox is sent as an empty list, and LocationCode fills both the region
            // and sub-region fields.
            searchString = JsonConvert.SerializeObject(new
            {
                Type = 1,
                SerialNumberInputValue = _viewModel.equipmentFilterViewModel.Contains,
                SerialNumber = contains,
                MachineModelCheckBox = machineModelNameList,
                MachineTypeCheckBox = _viewModel.equipmentFilterViewModel.MachineTypes,
                DealerCheckBox = DealerList,
                BrandCodeCheckBox = ModelList,
                TotalHoursStartInputValue = totalHoursMin,
                TotalHoursMaxInputValue = totalHoursMax,
                ActiveCheckBox = _viewModel.equipmentFilterViewModel.Status,
                WarrantyStart = startDate,
                WarrantyExpire = endDate,
                RegionCheckBox = _viewModel.equipmentFilterViewModel.LocationCode,
                SubRegionCheckBox = _viewModel.equipmentFilterViewModel.LocationCode
            });

            Logger.o.Info(searchString);
        }
    }
}
