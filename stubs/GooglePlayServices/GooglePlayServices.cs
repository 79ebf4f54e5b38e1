// Stand-in for Google Play services' availability check and GCM classes (Android.Gms.Common,
// Android.Gms.Iid, Android.Gms.Gcm; not served here): a plain push-token service that accepts the
// calls, hands out a token per sender and keeps the tokens issued and the topics subscribed, so a
// test can read them. Nothing leaves the machine.
using System;
using System.Collections.Generic;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Play services are always there.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Iid
{
    public class InstanceID : Java.Lang.Object
    {
        static readonly InstanceID instance = new InstanceID();

        /// <summary>
        /// Every token handed out, in order: the sender (authorized entity), the scope and the token.
        /// </summary>
        public static List<Tuple<string, string, string>> IssuedTokens { get; } = new List<Tuple<string, string, string>>();

        /// <summary>
        /// This app instance's id, part of each of its tokens.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString("N");

        public static InstanceID GetInstance(Android.Content.Context context)
        {
            return instance;
        }

        /// <summary>
        /// The same sender and scope always get the same token from one app instance.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Android.OS.Bundle extras)
        {
            var token = $"{Id}:{scope}:{authorizedEntity}";
            lock (IssuedTokens)
                IssuedTokens.Add(Tuple.Create(authorizedEntity, scope, token));
            return token;
        }
    }

    /// <summary>
    /// Base of the service told when the app's token must be renewed.
    /// </summary>
    public abstract class InstanceIDListenerService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Android.Gms.Gcm
{
    public static class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmPubSub : Java.Lang.Object
    {
        static readonly GcmPubSub instance = new GcmPubSub();

        /// <summary>
        /// Every topic subscription, in order: the token and the topic.
        /// </summary>
        public static List<KeyValuePair<string, string>> Subscriptions { get; } = new List<KeyValuePair<string, string>>();

        public static GcmPubSub GetInstance(Android.Content.Context context)
        {
            return instance;
        }

        public void Subscribe(string registrationToken, string topic, Android.OS.Bundle extras)
        {
            lock (Subscriptions)
                Subscriptions.Add(new KeyValuePair<string, string>(registrationToken, topic));
        }
    }
}
