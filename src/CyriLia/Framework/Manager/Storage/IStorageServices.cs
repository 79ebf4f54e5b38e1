/*
 * Inserts string key-value pairs as a batch, with a flag to override content, and reads back one
 * value by key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Storage
{
    public interface IStorageServices
    {
        Task InsertValue(Dictionary<string, string> map, bool overrideContent);
        Task<string> GetValue(string key);
    }
}
