/*
 * Searches an IRDPFileSystem depth-first for the first file whose path ends with a given name. A
 * directory's own files are checked before its subdirectories are searched, in the order they are
 * listed.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.IO;

namespace CyriLia.Framework.Utilities
{
    public class FileUtilities
    {
        public static async Task<string> FinderInPath(IRDPFileSystem fileSystem, string fileName, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            foreach (string file in await fileSystem.Directory.GetFiles(path))
            {
                // This is a suffix match, so "a.txt" also matches ".../data.txt".
                if (file.EndsWith(fileName, StringComparison.InvariantCulture))
                {
                    return file;
                }
            }
            string[] directories = await fileSystem.Directory.GetDirectories(path);
            string found = null;
            foreach (string directory in directories)
            {
                found = await FinderInPath(fileSystem, fileName, directory);
                if (!string.IsNullOrEmpty(found))
                {
                    break;
                }
            }
            // Null when no file anywhere in the tree matches.
            return found;
        }
    }
}
