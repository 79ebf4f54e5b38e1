/*
 * Builds an IFileInfo asynchronously from a file name.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.IO
{
    public interface IFileInfoFactory {
        Task<IFileInfo> FromFileName(string filename);
    }

}
