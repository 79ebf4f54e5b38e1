// Stand-in for the Android host's Android.App and Android.Content: the application and its context.
// The app's private folders live under the user's data folder ($XDG_DATA_HOME or ~/.local/share)/CalnoTor.
using System;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private static string DataDir => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "CalnoTor");

        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(DataDir, "files"));

        public virtual Java.IO.File CacheDir => new Java.IO.File(System.IO.Path.Combine(DataDir, "cache"));
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; protected set; } = new Android.Content.Context();
    }
}
