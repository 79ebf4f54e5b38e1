/*
 * Defines a disposable native server contract exposing its port as text and a settable
 * asynchronous content resolver.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace LanroRel
{
    public interface INativeHttpServer : IDisposable
    {
        string Port { get; }
        /// <summary>
        /// Settable function that turns a string into a Stream asynchronously.
        /// </summary>
        Func<string, Task<Stream>> ResolveContent { get; set; }
    }
}
