// Stand-in for the Plugin.InAppBilling store billing library (not served here): the activity-result
// hook the app's activity forwards to. The stand-in store opens no store screen, so there is no
// result to take. Needs the Android stand-in's Result and Intent (see Stubs.csproj).
using Android.App;
using Android.Content;

namespace Plugin.InAppBilling
{
    public partial class InAppBillingImplementation
    {
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
