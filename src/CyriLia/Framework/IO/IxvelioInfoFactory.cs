/*
 * Returns an IxvelioFileInfo for a path that PCLStorage resolves to a file, or null when it
 * resolves to nothing.
 */
using System.IO;
using System.Threading.Tasks;
using PCLStorage;

namespace CyriLia.Framework.IO
{
    public class IxvelioInfoFactory : IFileInfoFactory
    {
        public async Task<IFileInfo> FromFileName(string filename)
        {
            var found = await FileSystem.Current.GetFileFromPathAsync(filename);
            if (found == null)
                return null;

            // The info wraps System.IO.FileInfo on the same path string, not the PCLStorage file
            // object.
            return new IxvelioFileInfo(new FileInfo(filename));
        }
    }
}
