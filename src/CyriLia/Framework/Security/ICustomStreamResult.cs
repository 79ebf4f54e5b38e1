/*
 * Asynchronously maps an input stream to a result stream; the object is disposable.
 */
namespace CyriLia.Framework.Security
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public interface ICustomStreamResult : IDisposable
    {
        Task<Stream> Process(Stream stream);
    }
}
