/*
 * Supplies the hardware identifier that DeviceUdid hashes. That is the telephony device id when
 * the device has telephony and the app holds READ_PHONE_STATE, and the fixed string "android_id"
 * otherwise.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Telephony;

namespace CyriLia.Framework.Utils
{
    public class DeviceIDInfo
    {
        public static string HardwareUniqueID()
        {
            var telephonyManager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);

            if (HasTelephony() && (telephonyManager != null))
            {
                return telephonyManager.DeviceId;
            }

            return "android_id";
        }

        /// <summary>
        /// Before Froyo, any available telephony manager counts. From Froyo on, both the granted
        /// phone-state permission and the telephony system feature are required.
        /// </summary>
        static bool HasTelephony()
        {
            Context context = Android.App.Application.Context;
            var telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);

            if (telephonyManager == null)
                return false;

            var version = Build.VERSION.SdkInt;

            if (version < BuildVersionCodes.Froyo) // Older than 2.2
            {
                return true;
            }

            var packageManager = context.PackageManager;
            if ((packageManager != null) && (context.CheckCallingOrSelfPermission("android.permission.READ_PHONE_STATE") == Permission.Granted))
            {
                return packageManager.HasSystemFeature(PackageManager.FeatureTelephony);
            }

            return false;
        }
    }
}
