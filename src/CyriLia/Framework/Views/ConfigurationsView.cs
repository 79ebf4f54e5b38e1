/*
 * Shows version and service details in an activity, and is meant to run after the app has stored
 * them. It inflates the layout and waits for IDeviceInfo to refresh the native app settings. It
 * then fills four text views from the default shared preferences. Last, it reads a primary colour
 * from IConfigManager and tints two title views with it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using CyriLia.Framework.Utilities;
using Android.Preferences;
using MvvmCross;
using CyriLia.Framework.Config;
using Android.Graphics;
using Android.Content;

namespace CyriLia.Framework.Views
{
    [IntentFilter(new[] { "cyrilia.framework.views.ConfigurationsView" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    [Activity(Label = "Configurações", Theme = "@style/Theme.AppCompat.NoActionBar", ScreenOrientation = ScreenOrientation.Behind)]
    [Register("cyrilia.framework.views.ConfigurationsView")]
    public class ConfigurationsView : MvxFragmentActivity
    {
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetContentView(Resource.Layout.Configurations);
            // The addresses may have changed since the start stored them.
            await Mvx.IoCProvider.Resolve<IDeviceInfo>().UpdateNativeAppSettings();
            // These reads wait for the refresh to finish, so the views show the refreshed values.
            // A missing key shows as an empty string.
            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(this);
            FindViewById<TextView>(Resource.Id.framework).Text = pref.GetString(DeviceInfoCommon.FrameworkVersionKey, "");
            FindViewById<TextView>(Resource.Id.compilation).Text = pref.GetString(DeviceInfoCommon.CompilationHashsKey, "");
            FindViewById<TextView>(Resource.Id.configuration).Text = pref.GetString(DeviceInfoCommon.AppServiceKey, "");
            FindViewById<TextView>(Resource.Id.template1).Text = pref.GetString(DeviceInfoCommon.ShelfVersionKey, "");


            // A null or empty colour leaves both titles at their layout colour. A non-empty value
            // must be a string that Color.ParseColor accepts, such as "#RRGGBB".
            var primaryColor = await Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<string>(ConfigType.MobilePrimaryColor, true);
            if (!string.IsNullOrEmpty(primaryColor))
            {
                this.FindViewById<TextView>(Resource.Id.appTitle).SetTextColor(Color.ParseColor(primaryColor));
                this.FindViewById<TextView>(Resource.Id.servicesTitle).SetTextColor(Color.ParseColor(primaryColor));
            }
        }
    }
}
