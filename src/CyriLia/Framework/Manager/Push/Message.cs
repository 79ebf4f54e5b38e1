/*
 * Turns an incoming push intent into either an in-app callback or a system notification. Process
 * refreshes the static NotificationManager and, on Android O and later, makes sure a
 * high-importance vibrating channel exists. SendNotification then reads the title, the message and
 * an optional JSON action from the extras. While the app reports that it is running, the payload
 * goes to INotificationService. Otherwise a notification is posted, with an "Abrir" button that
 * opens MessagesActivity when an action is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Notification.Interfaces;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Views;

namespace CyriLia.Framework.Manager.Push
{
    public static class Message
    {
        private static NotificationManager NotificationManager { get; set; }
        private static NotificationChannel NotificationChannel { get; set; }
        /// <summary>
        /// The package name keeps the channel id distinct per app, and the same id is passed to the
        /// builder, so posted notifications land in this channel.
        /// </summary>
        private static readonly string NotificationChannelId = "push_" + Application.Context.PackageName;
        private static readonly string NotificationChannelTitle = "push";
        public static void Process(Context context, Intent intent)
        {
            var data = intent.Extras;
            var message = intent.GetStringExtra("data");
            var action = intent.GetStringExtra("action");

            // The manager must be set before the channel step and before Notify, because both use
            // it.
            SetupManager();
            SetupChannel();

            SendNotification(context, data);
        }

        private static void SetupManager()
        {
            NotificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
        }

        private static void SetupChannel()
        {
            // Channels only exist from API 26; on older versions NotificationChannel stays null
            // and the builder's channel id has no effect.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;
            // An existing channel is reused, so the settings below only apply the first time it is
            // created.
            NotificationChannel = NotificationManager.GetNotificationChannel(NotificationChannelId);
            if (NotificationChannel == null)
            {
                NotificationChannel = new NotificationChannel(NotificationChannelId, NotificationChannelTitle, NotificationImportance.High);
                NotificationChannel.EnableVibration(true);
                NotificationManager.CreateNotificationChannel(NotificationChannel);
            }
        }

        private static void SendNotification(Context context, Bundle data)
        {

            // Malformed action JSON is treated like a missing action, so the rest of the payload
            // is still shown.
            Dictionary<string, object> action = null;
            try
            {
                if (data.ContainsKey("action"))
                    action = JsonConvert.DeserializeObject<Dictionary<string, object>>(data.GetString("action"));
            }
            catch (JsonException)
            {
                action = null;
            }


            string title = ExtractContent(data, "title");
            string message = ExtractContent(data, "message");

            var dic = new Dictionary<string, object>
            {
                { "title", title },
                { "message", message }
            };

            // A payload with neither an action nor a message is dropped; for example, a title "Hi"
            // with an empty message and no action returns here.
            if (action != null)
                dic.Add("action", action);
            else if (string.IsNullOrEmpty(message))
                return;


            // While the app is running, no system notification is posted; if the service is not
            // registered yet, delivery waits until it is.
            if (IxvelioApplication.App.RunningStatus == AppRunningStatus.Running)
            {
                if (Mvx.IoCProvider.CanResolve<INotificationService>())
                    Mvx.IoCProvider.Resolve<INotificationService>().OnReceiveNotification(dic);
                else
                    Mvx.IoCProvider.CallbackWhenRegistered<INotificationService>(service => { service.OnReceiveNotification(dic); });

                return;
            }

            var packageManager = Application.Context.PackageManager;
            var applicationInformation = packageManager.GetApplicationInfo(Application.Context.PackageName, 0);
            // A non-empty title replaces the app label as the notification title and ticker.
            string appName = !string.IsNullOrEmpty(title) ? title : packageManager.GetApplicationLabel(applicationInformation);

            var builder = new NotificationCompat.Builder(Application.Context, NotificationChannelId);
            var intent = new Intent(context, typeof(MessagesActivity));
            // ClearTop with SingleTop reuses a MessagesActivity that is already running instead of
            // stacking a new copy, and the original extras travel with the intent.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.PutExtras(data);

            builder.SetAutoCancel(true)
                .SetTicker(appName)
                .SetDefaults((int)NotificationDefaults.All)
                .SetContentTitle(appName)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message));

            if (action != null)
            {
                // The time-based request code gives each notification its own PendingIntent, so
                // UpdateCurrent does not overwrite the extras of an earlier one.
                var pendingIntent = PendingIntent.GetActivity(context, DateTime.Now.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
                builder.AddAction(Android.Resource.Drawable.IcMenuMore, "Abrir", pendingIntent);
            }

            // GetIdentifier returns 0 when no "icon" mipmap exists, and the small icon is then
            // left unset.
            int id = Application.Context.Resources.GetIdentifier("icon", "mipmap", Application.Context.PackageName);
            if (id > 0)
                builder.SetSmallIcon(id);

            var notification = builder.Build();
            notification.Flags |= NotificationFlags.AutoCancel;
            IxvelioApplication.ApplicationIntent = data;
            // A time-derived id gives each push a new notification instead of replacing the
            // previous one.
            NotificationManager.Notify(Java.Lang.JavaSystem.CurrentTimeMillis().GetHashCode(), notification);
        }

        /// <summary>
        /// Returns an empty string rather than null when the key is missing or its value is null,
        /// so the callers' checks and the dictionary always get a string.
        /// </summary>
        private static string ExtractContent(Bundle data, string key)
        {
            var value = string.Empty;
            if (data.ContainsKey(key))
                value = data.GetString(key, string.Empty);

            return value;
        }


    }
}
