/*
 * Compares the running Android SDK level with named releases, and each check is true at or above
 * that level. HasJellyBean and HasKitKat return false on every device, so code guarded by them
 * never takes the newer branch.
 */
using Android.OS;
using System;

namespace CyriLia.Framework.Utils
{
    public class Version
    {
        public static bool HasFroyo()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Froyo;
        }

        public static bool HasGingerbread()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Gingerbread;
        }

        public static bool HasHoneycomb()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Honeycomb;
        }

        public static bool HasHoneycombMR1()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.HoneycombMr1;
        }

        public static bool HasJellyBean()
        {
            return false;
        }

        public static bool HasKitKat()
        {
            return false;
        }

    }
}
