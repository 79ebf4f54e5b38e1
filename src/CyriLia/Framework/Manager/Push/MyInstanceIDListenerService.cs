/*
 * When Google Play services reports an instance ID token refresh, starts RegistrationIntentService
 * to fetch a new token, publish it and subscribe it to the global topic.
 */
using Android.App;
using Android.Content;
using Android.Gms.Iid;
using MvvmCross.Platforms.Android;

namespace CyriLia.Framework.Manager.Push
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" }, Categories = new[] { "@PACKAGE_NAME@" })]
    class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
