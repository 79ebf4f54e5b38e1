// Stand-in for the Android host's Android.Provider, Android.Preferences and Android.Database: the device id (made once and kept in
// the app's files folder), the media store's URIs, default shared preferences, and data-set/content observers.
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            private static readonly object gate = new object();

            /// <summary>android_id: 16 hex digits made once and kept in the app's files folder; other names have no value.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                lock (gate)
                {
                    var file = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, ".android_id");
                    if (File.Exists(file))
                    {
                        var kept = File.ReadAllText(file).Trim();
                        if (kept.Length > 0) return kept;
                    }
                    var id = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, id);
                    return id;
                }
            }
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences((context?.PackageName ?? Android.App.Application.PackageNameValue) + "_preferences", FileCreationMode.Private);
    }

    /// <summary>A fragment listing preferences from an XML resource; the resource is not read.</summary>
    public class PreferenceFragment : Android.App.Fragment
    {
        public void AddPreferencesFromResource(int preferencesResId) { }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }

    public abstract class ContentObserver : Java.Lang.Object
    {
        private readonly Android.OS.Handler handler;

        protected ContentObserver(Android.OS.Handler handler) { this.handler = handler; }

        public virtual void OnChange(bool selfChange) { }
        public virtual void OnChange(bool selfChange, Android.Net.Uri uri) => OnChange(selfChange);

        public void DispatchChange(bool selfChange, Android.Net.Uri uri)
        {
            if (handler == null) OnChange(selfChange, uri);
            else handler.Post(() => OnChange(selfChange, uri));
        }
    }
}
