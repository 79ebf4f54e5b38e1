/*
 * Finds a directory on removable external storage, choosing the method by Android version. Up to
 * JellyBeanMr2 it scans the kernel mount table in /proc/mounts for a likely SD card line. Later
 * versions ask the context for its app-specific external files directories. When nothing is found,
 * the old path gives an empty string and the new one gives null, so callers must treat both as no
 * card.
 */
using Android.App;
using Android.OS;
using CyriLia.Framework.IO;
using System;
using System.IO;
using System.Linq;

namespace CyriLia.Framework.Utils
{
    public static class ExternalSdCardInfo
    {
        public static string GetExternalSdCardPath()
        {
            string path;
            if ((int)Build.VERSION.SdkInt <= ((int)BuildVersionCodes.JellyBeanMr2))
                path = GetPathFromOldAndroid();
            else
                path = GetPathFromNewerAndroid();

            return path;
        }

        private static string GetPathFromNewerAndroid()
        {
            var state = Android.OS.Environment.ExternalStorageState;

            if (!Android.OS.Environment.MediaMounted.Equals(state))
                return null;

            // GetExternalFilesDirs(null) returns one app-specific directory per storage volume; an
            // entry can be null when that volume is unavailable.
            var externalStorages = Application.Context.GetExternalFilesDirs(null);
            if (externalStorages == null || externalStorages.Length == 0)
                return null;

            // 0 - main external storage, 1 = secondary (if available)
            var directory = externalStorages.Length > 1 ? externalStorages[1] : externalStorages[0];

            if (directory != null && directory.Exists())
                return directory.AbsolutePath;

            // A missing directory is created; if Mkdir fails, the result is null.
            return (directory != null && directory.Mkdir()) ? directory.AbsolutePath : null;
        }

        private static string GetPathFromOldAndroid()
        {
            var dir = FilterExternalDirectory();
            if (!String.IsNullOrWhiteSpace(dir))
            {
                var fs = MvvmCross.Mvx.IoCProvider.Resolve<IRDPFileSystem>();

                var dirConcat = fs.Path.Combine(Application.Context.PackageName, "/files");
                // The package-and-files segment is put in front only when the mount point doesn't
                // already contain it, so a path that already has it is returned unchanged.
                if (!dir.Contains(dirConcat))
                {
                    dir = fs.Path.Combine(dirConcat, dir);
                }

                return dir;
            }
            
            return String.Empty;
        }

        private static string FilterExternalDirectory()
        {
            var txt = ReadMountedDirectories();
            string directoty = String.Empty;

            if (!String.IsNullOrWhiteSpace(txt))
            {
                // Splitting on both \n and \r leaves empty strings for \r\n line endings; the
                // "storage" filter on the next step drops them.
                var lines = txt.Split(new char[] { '\n', '\r' }).ToList();

                lines.RemoveAll(s => s.IndexOf("storage", StringComparison.OrdinalIgnoreCase) < 0);

                // Example: a line with a mount point such as /storage/extSdCard and the type vfat
                // contains "ext", "sd" and "fat" and is taken. Matching ignores case, and the
                // first such line wins.
                var filtered = lines
                    .FirstOrDefault(s => s.IndexOf("ext", StringComparison.OrdinalIgnoreCase) >= 0
                                      && s.IndexOf("sd", StringComparison.OrdinalIgnoreCase) >= 0
                                      && s.IndexOf("fat", StringComparison.OrdinalIgnoreCase) >= 0);

                if (!String.IsNullOrWhiteSpace(filtered))
                {
                    // Fields of a mount line are separated by spaces; the first field containing
                    // "/storage/" is taken as the mount point.
                    directoty = filtered.Split(' ').FirstOrDefault(s => s.IndexOf("/storage/", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (String.IsNullOrWhiteSpace(directoty))
                        return String.Empty;
                    else
                        return directoty ?? "";
                }
            }

            return directoty;
        }

        private static string ReadMountedDirectories()
        {
            return File.ReadAllText("/proc/mounts");
        }
    }
}
