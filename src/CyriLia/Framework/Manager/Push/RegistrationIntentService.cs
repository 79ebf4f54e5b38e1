/*
 * Fetches a GCM instance ID token on an IntentService worker thread and publishes it.
 * OnHandleIntent reads the sender ID from configuration and requests a token under a static lock.
 * It assigns the token to ICorePush when one is registered, then subscribes it to the global
 * topic. Any exception is reported as a push token error system message.
 */
using System;
using Android.App;
using Android.Gms.Iid;
using Android.Content;
using MvvmCross;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;
using Android.Gms.Gcm;

namespace CyriLia.Framework.Manager.Push
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        /// <summary>
        /// Static, so the token fetch, publication and subscription run one at a time across all
        /// service instances.
        /// </summary>
        static object locker = new object();
        public RegistrationIntentService() : base(typeof(RegistrationIntentService).Name) { }

        /// <summary>
        /// Runs on the service's worker thread and waits there for the config lookup, so the
        /// service stays alive until the token is published.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                string senderId = Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<string>(ConfigType.GCMSenderID, true).GetAwaiter().GetResult();

                // With no configured sender ID, registration is skipped without an error message.
                if (string.IsNullOrEmpty(senderId))
                    return;

                lock (locker)
                {
                    var token = InstanceID.GetInstance(this).GetToken(senderId, GoogleCloudMessaging.InstanceIdScope, null);
                    SendRegistrationToAppServer(token);

                    Subscribe(token);
                }
            }
            catch (Exception ex)
            {
                IxvelioSystemMessage.Create(SystemMessageType.PUSH_TOKEN_ERROR, ex).Send();
            }
        }

        private void SendRegistrationToAppServer(string token)
        {
            // Without a registered ICorePush the token is not stored, but the topic subscription
            // still runs.
            if (!Mvx.IoCProvider.CanResolve<ICorePush>())
                return;

            Mvx.IoCProvider.Resolve<ICorePush>().Token = token;
        }

        void Subscribe(string token)
        {
            var pubSub = GcmPubSub.GetInstance(this);
            pubSub.Subscribe(token, "/topics/global", null);
        }
    }
}
