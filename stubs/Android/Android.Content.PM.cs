// Stand-in for the Android host's Android.Content.PM: the manifest's enums and the package manager (the app's own package, with
// the version from the app's AndroidManifest.xml, or 1.0 / 1).
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Content.PM
{
    /// <summary>
    /// Imitates Android's package types: manifest enums and a PackageManager that knows only the
    /// app's own package, with version data from the parsed manifest.
    /// </summary>
    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6,
        SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, UserLandscape = 11, UserPortrait = 12,
        FullUser = 13, Locked = 14,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128,
        ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class PackageStats : Java.Lang.Object
    {
        public PackageStats(string pkgName) { PackageName = pkgName; }
        public string PackageName { get; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureTelephony = "android.hardware.telephony";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The features the device reports; the host or a test may change them.</summary>
        public static ISet<string> SystemFeatures { get; } = new HashSet<string> { FeatureTelephony };

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        private static bool Ours(string packageName) => packageName == Android.App.Application.PackageNameValue;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Other packages throw and flags are ignored, whereas Android looks up any installed
            // package.
            if (!Ours(packageName)) throw new NameNotFoundException(packageName);
            var m = Android.Content.Res.Resources.Manifest;
            return new PackageInfo { PackageName = packageName, VersionName = m.VersionName, VersionCode = m.VersionCode };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (!Ours(packageName)) throw new NameNotFoundException(packageName);
            return new ApplicationInfo { PackageName = packageName };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // Android also returns launch intents for other installed packages; here they give
            // null.
            if (!Ours(packageName)) return null;
            var main = Android.App.ActivityStack.FindMainLauncher();
            return main == null ? null : new Intent(Android.App.Application.Context, main) { Action = "android.intent.action.MAIN" };
        }

        /// <summary>
        /// Answers from the static set, not from the device.
        /// </summary>
        public bool HasSystemFeature(string name) => SystemFeatures.Contains(name);

        /// <summary>The [Application] Label, or the activity labels' first, else the package name.</summary>
        public string GetApplicationLabel(ApplicationInfo info)
        {
            var app = Android.App.Application.Current;
            var label = app == null ? null : ((Android.App.ApplicationAttribute)Attribute.GetCustomAttribute(app.GetType(), typeof(Android.App.ApplicationAttribute)))?.Label;
            return label ?? info?.PackageName;
        }
    }
}
