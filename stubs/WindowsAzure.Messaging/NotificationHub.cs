// Stand-in for the Azure Notification Hubs Android SDK (WindowsAzure.Messaging; not served here): a
// plain push-registration service that accepts the calls and keeps the registrations (device token
// and tags) of every hub made, so a test can read them. Nothing leaves the machine.
using System.Collections.Generic;
using System.Linq;

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        /// <summary>
        /// Every hub made, in order.
        /// </summary>
        public static List<NotificationHub> Hubs { get; } = new List<NotificationHub>();

        /// <summary>
        /// Every Register call on any hub, in order: the hub, the device token and its tags.
        /// </summary>
        public static List<System.Tuple<NotificationHub, string, string[]>> Registered { get; } = new List<System.Tuple<NotificationHub, string, string[]>>();

        public NotificationHub(string notificationHubPath, string connectionString, Android.Content.Context context)
        {
            NotificationHubPath = notificationHubPath;
            ConnectionString = connectionString;
            lock (Hubs)
                Hubs.Add(this);
        }

        public string NotificationHubPath { get; }

        public string ConnectionString { get; }

        /// <summary>
        /// The current registrations: each device token with its tags.
        /// </summary>
        public List<KeyValuePair<string, string[]>> Registrations { get; } = new List<KeyValuePair<string, string[]>>();

        public bool Disposed { get; private set; }

        public void UnregisterAll(string pnsHandle)
        {
            lock (Registrations)
                Registrations.RemoveAll(r => r.Key == pnsHandle);
        }

        public void Register(string pnsHandle, params string[] tags)
        {
            lock (Registrations)
                Registrations.Add(new KeyValuePair<string, string[]>(pnsHandle, tags?.ToArray() ?? new string[0]));
            lock (Registered)
                Registered.Add(System.Tuple.Create(this, pnsHandle, tags?.ToArray() ?? new string[0]));
        }

        protected override void Dispose(bool disposing)
        {
            Disposed = true;
            base.Dispose(disposing);
        }
    }
}
