/*
 * Activity that reads the device UDID from the app's default shared preferences once, on creation,
 * and puts it in one text view; nothing is written back.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using CyriLia.Framework.Utilities;
using Android.Content;

namespace CyriLia.Framework.Views
{
    /// <summary>
    /// Any implicit intent with this action name and the default category opens the screen, and
    /// Behind makes it follow the orientation of the activity beneath it.
    /// </summary>
    [IntentFilter(new[] { "cyrilia.framework.views.DeviceInfoView" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    [Activity(Label = "Aplicação", Theme = "@style/Theme.AppCompat.NoActionBar", ScreenOrientation = ScreenOrientation.Behind)]
    [Register("cyrilia.framework.views.DeviceInfoView")]
    public class DeviceInfoView : MvxFragmentActivity
    {
        // Shows the stored device UDID, or an empty string if none has been saved.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout has to be set before FindViewById, or the lookup of udid returns null and
            // setting its text throws.
            this.SetContentView(Resource.Layout.DeviceInfo);

            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(this);
            FindViewById<TextView>(Resource.Id.udid).Text = pref.GetString(DeviceInfoCommon.DeviceUdidKey, "");
        }
    }
}
