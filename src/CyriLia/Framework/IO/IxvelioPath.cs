/*
 * Path helpers that combine segments with the platform separator and strip the last segment from a
 * path.
 */
using PCLStorage;

namespace CyriLia.Framework.IO
{
    public class IxvelioPath : IPath
    {
        // Change / for \ to use this platform implementation
        public string Combine(params string[] args)
        {
            // With '/' as separator, segments "a" and "b\\c" give "a/b/c".
            var path = PortablePath.Combine(args);
            if (PortablePath.DirectorySeparatorChar == '/')
            {
                path = path.Replace('\\', '/');
            }
            else
            {
                path = path.Replace('/', '\\');
            }
            return path;
        }

        public string FileFolder(string path)
        {
            var separator = PortablePath.DirectorySeparatorChar;
            // "/data/files/x.pdf" splits into "", "data", "files" and "x.pdf". Cutting off
            // "/x.pdf" gives "/data/files". A path without a separator is returned unchanged, and
            // "a/b/" loses only its trailing separator.
            var array = path.Split(separator);
            string folderPath = path;

            if (array.Length > 1)
            {
                var lastFolder = array[array.Length - 1];
                var replace = $"{separator}{lastFolder}";

                folderPath = folderPath.Substring(0, folderPath.Length - replace.Length);
            }

            return folderPath;
        }
    }
}
