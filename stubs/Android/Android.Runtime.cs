// Stand-in for the Android host's Android.Runtime: binding attributes and handle ownership. No Java runs behind them.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
        public int ApiSince { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's packaged assets; the stand-in serves them from the folder "assets" beside the program.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        public static string Root { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "assets");

        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(Root, fileName));

        public string[] List(string path)
        {
            var dir = System.IO.Path.Combine(Root, path);
            return System.IO.Directory.Exists(dir)
                ? System.Array.ConvertAll(System.IO.Directory.GetFileSystemEntries(dir), System.IO.Path.GetFileName)
                : new string[0];
        }
    }
}
