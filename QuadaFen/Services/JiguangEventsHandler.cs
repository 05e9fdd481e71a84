/*
 * Reacts to push SDK callbacks for alias and tag registration, opened notifications, received
 * messages and registration. Alias and tag results with a retryable code are sent again once after
 * a 20-second wait, and a final failed alias result is shown to the user as a toast. Opened
 * notifications become page requests on a stack, which ShowPushNotificationPage drains through
 * Shell navigation once the user is logged in and has a PIN. The callbacks,
 * ShowPushNotificationPage and Reset all share that stack, and the last two take turns on one
 * semaphore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JiguangPush;
using QuadaFen.Api;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Services
{
    public class JiguangEventsHandler : IJiguangEvents
    {
        /// <summary>
        /// One pending navigation: a page kind ("NoticeDetail", "FenceList" or "FaultAlert") and
        /// the value handed to that page as a query parameter.
        /// </summary>
        private struct PushedPage
        {
            public string PushedPageType;
            public string PushedPageArgument;
        }

        private static JiguangEventsHandler instance = null;
        /// <summary>
        /// The single shared handler, created on first access because the constructor is private.
        /// </summary>
        public static JiguangEventsHandler I {
            get {
                if (instance == null) {
                    instance = new JiguangEventsHandler();
                }
                return instance;
            }
        }

        /// <summary>
        /// Set while a retry is pending, so a second retryable result in a row is taken as final
        /// instead of retrying again. The flags are static and shared by every call.
        /// </summary>
        private static bool isAliasRetry = false;
        private static bool isTagsRetry = false;

        /// <summary>
        /// Last in, first out: if several notifications are opened before the stack is drained, the
        /// most recently opened page is navigated to first.
        /// </summary>
        private readonly Stack<PushedPage> pushedPageStack = new Stack<PushedPage>();

        /// <summary>
        /// Held by ShowPushNotificationPage while it drains the stack and by Reset while it clears
        /// it, so the two cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim loadingSemaphore = new SemaphoreSlim(1);

        private JiguangEventsHandler()
        {
           
        }

        /// <summary>
        /// The codes listed here lead to one delayed resubmission. Every other code, including 0,
        /// is treated as final.
        /// </summary>
        private bool shouldTryAgain(int resCode)
        {
            switch (resCode)
            {
                case 6002:
                case 6011:
                case 6012:
                case 6014:
                case 6020:
                case 6022:
                    return true;

                default:
                    return false;
            }
        }

        public async void OnAliasResult(int resCode, string alias, int sequence)
        {
            var safeAlias = alias ?? "null";
            Logger.o.Info(String.Format("JPush OnAliasResult ResCode ={0}, Alias={1}, sequence = {2}", resCode, safeAlias, sequence));

            // Example: a 6002 result with no retry pending sets the flag, sleeps 20 s on a pool
            // thread and sends the alias again. When the next callback arrives the flag is set, so
            // it takes the else branch, clears the flag and, if the code is still non-zero, shows
            // the message for that code.
            if (this.shouldTryAgain(resCode) && !isAliasRetry)
            {
                isAliasRetry = true;
                Logger.o.Info("JPush OnAliasResult wait 20 sec ");
                await Task.Run(() =>
                {
                    Thread.Sleep(20 * 1000);
                    // A null or empty alias is resubmitted as DeleteAlias. Any other alias is
                    // resubmitted as SetAlias with the same value.
                    if (alias == null || alias.Length == 0)
                    {
                        JPush.Service.DeleteAlias();
                    }
                    else
                    {
                        JPush.Service.SetAlias(alias);
                    }
                    Logger.o.Info("JPush OnAliasResult try again");
                });
            }
            else
            {
                isAliasRetry = false;
                // No toast is shown for a null or empty alias, whatever the code.
                if (alias == null || alias.Length == 0)
                {
                    return;
                }
                if (resCode != 0)
                {
                    string errorMessage;
                    // 6002 and 6027 each have their own message. Any other non-zero code gets a
                    // generic message that includes the code.
                    switch (resCode)
                    {
                        case 6002:
                            errorMessage = "初始化推送服务超时。您将无法收到推送消息。请确认网络信号后尝试重新登录。";;
                            break;
                        case 6027:
                            errorMessage = "超过推送最大设备数限制。您将无法收到推送消息。请与管理员联系。";
                            break;
                        default:
                            errorMessage = $"初始化推送服务发生错误{resCode}。您将无法收到推送消息。请与管理员联系。";
                            break;
                    }

                    // BeginInvokeOnMainThread queues the toast on the UI thread, whichever thread
                    // this callback runs on.
                    Device.BeginInvokeOnMainThread(async () => { await PopupToast.Display(errorMessage); });
                }
            }
        }

        public async void OnTagResult(int resCode, string[] tags, int sequence)
        {
            Logger.o.Info(String.Format("JPush OnTagResult ResCode ={0}, sequence = {1}", resCode, sequence));

            // Uses the same one-shot retry as aliases, but shows no message on a final failure.
            if (this.shouldTryAgain(resCode) && !isTagsRetry)
            {
                isTagsRetry = true;
                await Task.Run(() =>
                {
                    Thread.Sleep(20 * 1000);
                    // A null tag array is resubmitted as CleanTags, while an empty array still
                    // goes through SetTags.
                    if (tags == null)
                    {
                        JPush.Service.CleanTags();
                    }
                    else
                    {
                        JPush.Service.SetTags(tags);
                    }
                    Logger.o.Info("JPush OnTagResult try again");
                });
            }
            else
            {
                isTagsRetry = false;
            }
        }

        public async void OnMessageOpened(string title, string body, int badgeNumber, Dictionary<string, string> extras)
        {
            Logger.o.Info(String.Format("JPush OnMessageOpened Push Notification opened title ={0}, body={1}, badgeNumber = {2}, extras count = {3}",
                                    title, body, badgeNumber, extras.Count));

            // The badge is cleared on every open, even when no page gets queued.
            JPush.Service.ClearAppIconBadge();

            // Without an OpenPage key nothing is queued or navigated. The extras keys are then
            // checked in the order NoticeID, CN, EN, SerialNumber, and only the first one present
            // is used, so each notification queues at most one page.
            if (extras.ContainsKey("OpenPage"))
            {
                if (extras.TryGetValue("NoticeID", out string noticeId))
                {
                    string openPage = extras["OpenPage"];
                    if (openPage.Equals("NoticeDetail", StringComparison.CurrentCultureIgnoreCase))
                    {
                        pushedPageStack.Push(new PushedPage { PushedPageType = "NoticeDetail", PushedPageArgument = noticeId });
                    }
                    else
                    {
                        Logger.o.Warn("Push notification: OpenPage " + openPage + " is not recognized");
                    }
                    // Navigation happens right away only when the app is awake and the home page
                    // has loaded. Otherwise the request stays on the stack for a later
                    // ShowPushNotificationPage call. The call is made even when OpenPage was not
                    // recognized, which still drains earlier requests.
                    if ((App.Current as App).IsAwake && (App.Current as App).IsHomePageLoaded)
                    {
                        await ShowPushNotificationPage();
                    }
                }
                else if (extras.TryGetValue("CN", out string cn))
                {
                    // CN and EN both lead to FenceList, with the value becoming its Content
                    // parameter. CN wins when both keys are present.
                    string openPage = extras["OpenPage"];
                    if (openPage.Equals("FenceList", StringComparison.CurrentCultureIgnoreCase))
                    {
                        pushedPageStack.Push(new PushedPage { PushedPageType = "FenceList", PushedPageArgument = cn });
                    }
                    else
                    {
                        Logger.o.Warn("Push notification: OpenPage " + openPage + " is not recognized");
                    }
                    if ((App.Current as App).IsAwake && (App.Current as App).IsHomePageLoaded)
                    {
                        await ShowPushNotificationPage();
                    }
                }
                else if (extras.TryGetValue("EN", out string en))
                {
                    string openPage = extras["OpenPage"];
                    if (openPage.Equals("FenceList", StringComparison.CurrentCultureIgnoreCase))
                    {
                        pushedPageStack.Push(new PushedPage { PushedPageType = "FenceList", PushedPageArgument = en });
                    }
                    else
                    {
                        Logger.o.Warn("Push notification: OpenPage " + openPage + " is not recognized");
                    }
                    if ((App.Current as App).IsAwake && (App.Current as App).IsHomePageLoaded)
                    {
                        await ShowPushNotificationPage();
                    }
                }
                else if (extras.TryGetValue("SerialNumber", out string serialNumber))
                {
                    string openPage = extras["OpenPage"];
                    if (openPage.Equals("FaultAlert", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Logger.o.Info("Pushing to fault alert: " + serialNumber);
                        pushedPageStack.Push(new PushedPage { PushedPageType = "FaultAlert", PushedPageArgument = serialNumber });
                    }
                    else
                    {
                        Logger.o.Warn("Push notification: OpenPage " + openPage + " is not recognized");
                    }
                    if ((App.Current as App).IsAwake && (App.Current as App).IsHomePageLoaded)
                    {
                        await ShowPushNotificationPage();
                    }
                }

            }
        }


        /// <summary>
        /// Only logs the message; nothing is queued.
        /// </summary>
        public void OnReceivedMessage(string title, string body, int badgeNumber, Dictionary<string, string> extras)
        {
            Logger.o.Info(String.Format("JPush OnReceivedMessage Push Notification received title ={0}, body={1}, badgeNumber = {2}, extras count = {3}",
                                    title, body, badgeNumber, extras.Count));
        }

        public void OnRegister(string registrationId)
        {
            Logger.o.Info("JPush OnRegister RegID = " + registrationId);
        }

        public async Task ShowPushNotificationPage()
        {
            Logger.o.Info("ShowPushNotificationPage");
            // Returns before touching the semaphore or the stack unless the user is logged in and
            // a PIN is stored. HasPIN is only queried when logged in, and pending pages stay
            // queued.
            bool isPINSet = AuthService.I.IsLoggedIn;
            if (isPINSet)
            {
                isPINSet = await PINService.HasPIN();
            }
            if (!isPINSet)
            {
                return;
            }

            try
            {
                // Waits for any other drain or Reset to finish. The loop then pops until the stack
                // is empty, including pages pushed by callbacks while it was navigating.
                await loadingSemaphore.WaitAsync();
                while (pushedPageStack.Count != 0)
                {
                    PushedPage pushedPage = pushedPageStack.Pop();

                    Logger.o.Info("Notification to " + pushedPage.PushedPageType);
                    try
                    {
                        // Kind comparisons are ordinal and case-sensitive. That matches, because
                        // OnMessageOpened pushes only these exact literals.
                        if ("NoticeDetail".Equals(pushedPage.PushedPageType))
                        {
                            // Each kind maps to a Shell route named after its page class. For
                            // example, a NoticeDetail request with argument "42" navigates to
                            // "NotificationDetailPage?ItemId=42".
                            await Shell.Current.GoToAsync($"{nameof(NotificationDetailPage)}?ItemId={pushedPage.PushedPageArgument}");
                        }
                        else if ("FenceList".Equals(pushedPage.PushedPageType))
                        {
                            await Shell.Current.GoToAsync($"{nameof(FenceListPage)}?Content={pushedPage.PushedPageArgument}");
                        }
                        else if ("FaultAlert".Equals(pushedPage.PushedPageType))
                        {
                            Logger.o.Info("opening fault alert");
                            await Shell.Current.GoToAsync($"{nameof(SingleFaultListPage)}?{nameof(SingleFaultListPage.NewSerialNumber)}={pushedPage.PushedPageArgument}");
                        }
                        else
                        {
                            Logger.o.Warn("Push notification: OpenPage " + pushedPage.PushedPageType + " is not recognized");
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed navigation is logged and the loop moves on to the next request,
                        // so one failure does not leave the rest queued.
                        Logger.o.Error(e);
                    }
                }
            }
            finally
            {
                loadingSemaphore.Release();
            }
        }

        /// <summary>
        /// Drops all pending page requests and clears shown notifications and the app badge, after
        /// waiting for any drain in progress.
        /// </summary>
        public async Task Reset()
        {
            await loadingSemaphore.WaitAsync();
            try
            {
                pushedPageStack.Clear();
                JPush.Service.ClearAllNotifications();
                JPush.Service.ClearAppIconBadge();
            }
            finally
            {
                loadingSemaphore.Release();
            }
        }
    }
}
