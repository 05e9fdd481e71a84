/*
 * Connects the Jiguang push SDK on Android to the shared push interface that the rest of the app
 * calls through JPush.Service. Init stores the activity and event handler in static fields and
 * registers this instance, and StartService must run after it because it starts the SDK with that
 * stored activity. Each tag and alias call takes a new sequence number, passes it to the SDK and
 * returns it, so the caller can match the asynchronous result that arrives later. The broadcast
 * receiver reads the same static handler and activity to forward messages, notification taps, tag
 * and alias results and the registration ID.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using CN.Jpush.Android.Api;
using CN.Jpush.Android.Service;
using Java.Lang;
using JiguangPush;
using Newtonsoft.Json;
using QuadaFen.Util;
using Xamarin.Forms.Platform.Android;
using JPush = JiguangPush.JPush;

namespace JiguangPushAndroid
{
    public class JiguangAndroidService : IJiguangServicePlatformPrototype
    {
        /// <summary>
        /// Static so that PushMessageReceiver, which the system creates separately, can reach the
        /// activity and handler through the properties below. Both stay null until Init runs.
        /// </summary>
        private static FormsAppCompatActivity androidContext;
        private static IJiguangEvents eventsHandler;
        /// <summary>
        /// Last sequence number handed out. It starts at 0, so the first value returned is 1.
        /// </summary>
        private int _sequence;

        public void Init(FormsAppCompatActivity context, IJiguangEvents callerEventsHandler)
        {
            androidContext = context;
            eventsHandler = callerEventsHandler;
            // From here on, code in the app's shared layer calls this instance through
            // JPush.Service. MainActivity calls StartService through it.
            JPush.Service = this;
        }

        public void StartService()
        {
            Logger.o.Info("JiguangAndroidService.StartService");
            // Initializes the SDK with the activity stored by Init. If Init has not run, this gets
            // a null context.
            JPushInterface.Init(androidContext);
            var b = new BasicPushNotificationBuilder(androidContext);
            b.StatusBarDrawable = QuadaFen.Droid.Resource.Mipmap.icon;
            // AutoCancel removes the notification once the user taps it. ShowLights lets the LED
            // flash.
            b.NotificationFlags = (int) NotificationFlags.AutoCancel |
                                  (int) NotificationFlags.ShowLights;
            b.NotificationDefaults = (int) NotificationDefaults.Sound |
                                     (int) NotificationDefaults.Vibrate |
                                     (int) NotificationDefaults.Lights;
            // Registers the builder as builder ID 1.
            JPushInterface.SetPushNotificationBuilder(new Integer(1), b);
        }

        /// <summary>
        /// Every read has a side effect: it advances the counter before returning it. When the
        /// counter reaches int.MaxValue it is reset to 0 before return. So after int.MaxValue - 1
        /// the next read returns 0, not int.MaxValue.
        /// </summary>
        public int sequence
        {
            get
            {
                _sequence++;
                if (_sequence >= int.MaxValue)
                {
                    _sequence = 0;
                }

                return _sequence;
            }
        }

        /// <summary>
        /// The same pattern is used for each tag and alias call. It takes one sequence value,
        /// passes it to the SDK, and returns that same value. The SDK reports the outcome later
        /// through OnTagOperatorResult or OnAliasOperatorResult, carrying this number.
        /// </summary>
        int IJiguangServicePlatformPrototype.AddTags(string[] tags)
        {
            int seq = sequence;
            JPushInterface.AddTags(androidContext, seq, tags);
            return seq;
        }

        int IJiguangServicePlatformPrototype.CleanTags()
        {
            int seq = sequence;
            JPushInterface.CleanTags(androidContext, seq);
            return seq;
        }

        void IJiguangServicePlatformPrototype.ClearAppIconBadge()
        {
            // Badge number 0 removes the badge.
            JPushInterface.SetBadgeNumber(androidContext, 0);
        }

        int IJiguangServicePlatformPrototype.DeleteAlias()
        {
            int seq = sequence;
            JPushInterface.DeleteAlias(androidContext, seq);
            return seq;
        }

        int IJiguangServicePlatformPrototype.DeleteTags(string[] tags)
        {
            int seq = sequence;
            JPushInterface.DeleteTags(androidContext, seq, tags);
            return seq;
        }

        int IJiguangServicePlatformPrototype.GetAlias()
        {
            int seq = sequence;
            JPushInterface.GetAlias(androidContext, seq);
            return seq;
        }

        int IJiguangServicePlatformPrototype.GetAllTags()
        {
            int seq = sequence;
            JPushInterface.GetAllTags(androidContext, seq);
            return seq;
        }

        int IJiguangServicePlatformPrototype.SetAlias(string alias)
        {
            int seq = sequence;
            JPushInterface.SetAlias(androidContext, seq, alias);
            return seq;
        }

        bool IJiguangServicePlatformPrototype.SetBadge(int badgeNumber)
        {
            JPushInterface.SetBadgeNumber(androidContext, badgeNumber);
            // Returns true whatever the SDK does with the number.
            return true;
        }

        int IJiguangServicePlatformPrototype.SetTags(string[] tags)
        {
            int seq = sequence;
            JPushInterface.SetTags(androidContext, seq, tags);
            return seq;
        }

        public static FormsAppCompatActivity ActivityContext => androidContext;

        string IJiguangServicePlatformPrototype.GetRegistrationID()
        {
            return JPushInterface.GetRegistrationID(androidContext);
        }

        /// <summary>
        /// There is no await, so the task completes at once. Its value says whether the user has
        /// notifications enabled for this app.
        /// </summary>
        async System.Threading.Tasks.Task<bool> IJiguangServicePlatformPrototype.HasPermission()
        {
            return NotificationManagerCompat.From(androidContext).AreNotificationsEnabled();
        }

        void IJiguangServicePlatformPrototype.ClearAllNotifications()
        {
            JPushInterface.ClearAllNotifications(androidContext);
        }

        public static IJiguangEvents EventsHandler => eventsHandler;
    }

    /// <summary>
    /// Registered under this fixed name, so the manifest entry and the SDK refer to the receiver by
    /// it.
    /// </summary>
    [BroadcastReceiver(Name = "JiguangPushAndroid.PushMessageReceiver")]
    internal class PushMessageReceiver : JPushMessageReceiver
    {
        public override void OnMessage(Context context, CustomMessage customMessage)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                try
                {
                    // The custom message's extra field must be a JSON object whose values are all
                    // strings. If it is not, the exception is logged and the handler is not
                    // called.
                    var d = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(customMessage.Extra);
                    JiguangAndroidService.EventsHandler.OnReceivedMessage(customMessage.Title, customMessage.Message, 0, d);
                }
                catch (System.Exception e)
                {
                    Logger.o.Error(e);
                }
            }
        }

        public override void OnNotifyMessageOpened(Context context, NotificationMessage message)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                try
                {
                    // The notification's extras go through the same parsing as in OnMessage. A
                    // parse failure is logged and skips only the handler; the activity is still
                    // brought forward below.
                    var d = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(message.NotificationExtras);
                    JiguangAndroidService.EventsHandler.OnMessageOpened(message.NotificationTitle, message.NotificationContent, 0, d);
                }
                catch (System.Exception e)
                {
                    Logger.o.Error(e);
                }
            }

            // If Init has stored an activity, the app's own activity is brought back instead of
            // the SDK's default action on tap.
            if (JiguangAndroidService.ActivityContext != null)
            {
                var activity = JiguangAndroidService.ActivityContext;

                // SetFlags replaces the flags on the activity's launch intent. SingleTop and
                // ReorderToFront reuse the existing instance rather than stacking a new one.
                Intent intent = activity.Intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ResetTaskIfNeeded | ActivityFlags.ReorderToFront);

                activity.StartActivity(intent);
            }
            else
            {
                base.OnNotifyMessageOpened(context, message);
            }
        }

        public override void OnAliasOperatorResult(Context context, JPushMessage jPushMessage)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                // The sequence here is the one returned by SetAlias, GetAlias or DeleteAlias.
                JiguangAndroidService.EventsHandler.OnAliasResult(jPushMessage.ErrorCode, jPushMessage.Alias, jPushMessage.Sequence);
            }
        }

        public override void OnTagOperatorResult(Context context, JPushMessage jPushMessage)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                // Tags may be null when the operation failed; the handler then gets a null array.
                JiguangAndroidService.EventsHandler.OnTagResult(jPushMessage.ErrorCode, jPushMessage.Tags?.ToArray(),
                    jPushMessage.Sequence);
            }
        }

        /// <summary>
        /// Results of tag checks go to the same OnTagResult callback as tag operations, with null
        /// tags passed as null.
        /// </summary>
        public override void OnCheckTagOperatorResult(Context context, JPushMessage jPushMessage)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                JiguangAndroidService.EventsHandler.OnTagResult(jPushMessage.ErrorCode, jPushMessage.Tags?.ToArray(),
                    jPushMessage.Sequence);
            }
        }

        /// <summary>
        /// Receives the registration ID once the SDK has registered the device.
        /// </summary>
        public override void OnRegister(Context context, string registrationId)
        {
            if (JiguangAndroidService.EventsHandler != null)
            {
                JiguangAndroidService.EventsHandler.OnRegister(registrationId);
            }
        }
    }
}
