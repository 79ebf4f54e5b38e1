/*
 * Registers this Android device for push with an Azure Notification Hub, and is bound as the
 * singleton push service. UpdateConfiguration builds the hub client from a connection string and
 * hub name, or clears it when either is empty, and then signals Initialized. Register uses that
 * client to swap the device's registrations for one carrying the given tags, and returns false
 * until a client exists.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Config;
using DrabeRa;
using CyriLia.Framework.Authentication;

namespace DrabeRa.Android
{
    [global::Android.Runtime.Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(CyriLia.Framework.Manager.Push.ICorePush))]
    public class NotificationHubAndroid : NotificationHub
    {
        /// <summary>
        /// Null until UpdateConfiguration gets both a connection and a hub name; each new
        /// configuration replaces it.
        /// </summary>
        WindowsAzure.Messaging.NotificationHub notificationHub;

        public NotificationHubAndroid(IAuthService authService, IRDPSystemMessage systemMessage, IConfigManager configManager, IDeviceInfo deviceInfo)
            : base(authService, systemMessage, configManager, deviceInfo)
        {
        }

        //unique identifier device (Android).
        public override async Task<bool> Register(object token, List<string> tags)
        {
            var deviceToken = token as string;
            if (deviceToken == null || notificationHub == null)
                return false;

            var tagsArray = tags?.ToArray();

            try
            {
                // Task.Run moves the blocking hub calls onto a thread-pool thread. Unregistering
                // first means the new tags replace earlier registrations for this token rather
                // than adding to them.
                await Task.Run(() =>
                {
                    notificationHub.UnregisterAll(deviceToken);
                    notificationHub.Register(deviceToken, tagsArray);
                });

            }
            catch (Exception ex) { System.Console.WriteLine(ex); return false; }

            return true;
        }

        protected override async Task UpdateConfiguration(string connection, string hub)
        {
            // The old client is disposed before the emptiness check, so empty settings leave
            // Register returning false.
            notificationHub?.Dispose();
            notificationHub = null;

            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(hub))
                return;

            var appContext = global::Android.App.Application.Context.ApplicationContext;
            notificationHub = new WindowsAzure.Messaging.NotificationHub(hub, connection, appContext);
            // Initialized completes once; a later configuration only replaces the hub.
            Initialized.TrySetResult(true);
            await Task.FromResult(0);
        }

    }
}
