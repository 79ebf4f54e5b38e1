/*
 * Contract for starting crash and analytics reporting with a key.
 */
using System.Threading.Tasks;

namespace IXVELIOMobileCenter
{
    public interface IMobileCenterConfigure
    {
        Task Initialize(string key);
    }
}
