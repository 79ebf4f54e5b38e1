/*
 * Async file operations on string paths. OpenRead, OpenWrite and Create return streams, and Rename
 * returns a bool.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyriLia.Framework.IO
{
    public interface IFile
    {
        Task<bool> Exists(string path);

        Task<bool> Rename(string path, string newName);

        Task<Stream> OpenRead(string path);

        Task<Stream> OpenWrite(string path);

        Task<Stream> Create (string path);

        Task Delete(string path);
    }

}
