/*
 * Checks the local content server, resolved from the IoC container, over real loopback HTTP. Each
 * test sets ResolveContent, the callback that maps a request path to a stream or null, and then
 * requests that path with HttpClient on the server's Port. A resolved stream is served with its
 * bytes and a MIME type. A null stream and a throwing callback both get 404, and after Dispose the
 * port no longer accepts connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanroRel;
using MvvmCross;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The reader's local content server: 008 AndroidHttpServer as the app registers it.
    /// </summary>
    [Collection("app")]
    public class LocalHttpServerTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// Port is a string and goes into the URL as is; each call uses a new HttpClient.
        /// </summary>
        private static Task<HttpResponseMessage> Get(INativeHttpServer server, string path) =>
            new HttpClient().GetAsync($"http://127.0.0.1:{server.Port}{path}");

        [Fact]
        public async Task GetAnswersWithTheResolvedContentAndItsMimeType()
        {
            var chapter = Encoding.UTF8.GetBytes("<html><body><p>Um.</p></body></html>");
            using (var server = Mvx.IoCProvider.Resolve<INativeHttpServer>())
            {
                // Only this exact path resolves; every other path gets a null stream.
                server.ResolveContent = path => Task.FromResult<Stream>(path == "/Text/ch1.xhtml" ? new MemoryStream(chapter) : null);

                var response = await Get(server, "/Text/ch1.xhtml");

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("application/xhtml+xml", response.Content.Headers.ContentType.MediaType);
                Assert.Equal(chapter, await response.Content.ReadAsByteArrayAsync());
            }
        }

        [Fact]
        public async Task MissingOrFailedContentAnswers404()
        {
            using (var server = Mvx.IoCProvider.Resolve<INativeHttpServer>())
            {
                // The callback throws synchronously instead of returning a faulted task, and the
                // server still answers 404.
                server.ResolveContent = path => path == "/broken.css" ? throw new IOException("unreadable") : Task.FromResult<Stream>(null);

                Assert.Equal(HttpStatusCode.NotFound, (await Get(server, "/nothing.xhtml")).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, (await Get(server, "/broken.css")).StatusCode);
            }
        }

        [Fact]
        public async Task DisposedServerNoLongerAccepts()
        {
            var server = Mvx.IoCProvider.Resolve<INativeHttpServer>();
            // The port is read before Dispose so the same port can be tried afterwards.
            var port = int.Parse(server.Port);

            server.Dispose();

            // A refused connection surfaces as a SocketException, showing nothing listens on the
            // old port.
            using (var client = new TcpClient())
                await Assert.ThrowsAnyAsync<SocketException>(() => client.ConnectAsync(IPAddress.Loopback, port));
        }
    }
}
