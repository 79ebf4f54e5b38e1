/*
 * Async directory operations on string paths. Delete defaults to recursive, and Size returns a
 * long.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.IO
{
    public interface IDirectory
    {
        Task<bool> Exists(string path);

        Task Delete(string path, bool recursive = true);

        Task Move(string fromPath, string toPath);

        Task<string[]> GetFiles(string path);

        Task<string[]> GetDirectories(string path);

        Task Create(string path);

        Task<long> Size(string path);
    }

}
