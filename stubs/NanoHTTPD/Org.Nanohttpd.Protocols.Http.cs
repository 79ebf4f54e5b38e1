// Stand-in for NanoHTTPD (org.nanohttpd.protocols.http, the Java library behind the 009 binding, whose jar is absent):
// a small HTTP server on System.Net.Sockets with the members 008 (AndroidHttpServer) and the binding use.
// One request a connection (the answer says Connection: close); each connection runs on its own thread, as upstream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Runtime;
using Org.Nanohttpd.Protocols.Http.Request;
using Org.Nanohttpd.Util;

namespace Org.Nanohttpd.Protocols.Http
{
    /// <summary>The server: listens on hostname:port (port 0 = a free one), hands each request to the interceptors, then to Serve.</summary>
    public abstract class NanoHTTPD : Java.Lang.Object
    {
        private static readonly IDictionary<string, string> mimeTypes = new Dictionary<string, string>();

        private readonly string hostname;
        private readonly int myPort;
        private readonly List<IHandler> interceptors = new List<IHandler>();
        private readonly List<ClientHandler> clients = new List<ClientHandler>();
        private TcpListener listener;
        private Thread acceptThread;

        protected NanoHTTPD(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected NanoHTTPD(string hostname, int port)
        {
            this.hostname = hostname;
            myPort = port;
        }

        /// <summary>The shared extension → MIME type table (empty until a server adds to it).</summary>
        public static IDictionary<string, string> MimeTypes() => mimeTypes;

        /// <summary>The type for the extension of the uri: the table first, else the common types (MimeTypesMap), else application/octet-stream.</summary>
        public static string GetMimeTypeForFile(string uri)
        {
            var dot = uri?.LastIndexOf('.') ?? -1;
            if (dot >= 0 && mimeTypes.TryGetValue(uri.Substring(dot + 1).ToLowerInvariant(), out var mime))
                return mime;
            return HeyRed.Mime.MimeTypesMap.GetMimeType(uri ?? "");
        }

        /// <summary>The port listened on, or -1 when not listening.</summary>
        public int ListeningPort => listener != null ? ((IPEndPoint)listener.LocalEndpoint).Port : -1;

        /// <summary>An interceptor sees each request first; a non-null Response from it is the answer.</summary>
        public void AddHTTPInterceptor(IHandler interceptor) => interceptors.Add(interceptor);

        public void Start()
        {
            var address = hostname == null ? IPAddress.Any : IPAddress.TryParse(hostname, out var ip) ? ip : Dns.GetHostAddresses(hostname)[0];
            var server = new TcpListener(address, myPort);
            server.Start();
            listener = server;
            acceptThread = new Thread(() => Accept(server)) { IsBackground = true, Name = "NanoHttpd Main Listener" };
            acceptThread.Start();
        }

        /// <summary>Closes the listening socket and every open connection; the port no longer accepts.</summary>
        public void Stop()
        {
            var server = listener;
            listener = null;
            server?.Stop();
            lock (clients)
                foreach (var client in clients.ToArray())
                    client.Close();
            if (acceptThread != null && acceptThread != Thread.CurrentThread)
                acceptThread.Join();
            acceptThread = null;
        }

        private void Accept(TcpListener server)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = server.AcceptSocket();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                var client = new ClientHandler(this, socket);
                lock (clients)
                    clients.Add(client);
                new Thread(client.Run) { IsBackground = true, Name = "NanoHttpd Request Processor" }.Start();
            }
        }

        internal void Closed(ClientHandler client)
        {
            lock (clients)
                clients.Remove(client);
        }

        /// <summary>The interceptors in the order added, then Serve.</summary>
        internal Response.Response Handle(IHTTPSession session)
        {
            foreach (var interceptor in interceptors.ToArray())
            {
                if (interceptor.Handle((Java.Lang.Object)session) is Response.Response response)
                    return response;
            }
            return Serve(session);
        }

        /// <summary>Answers 404 unless a subclass serves the request.</summary>
        protected virtual Response.Response Serve(IHTTPSession session) =>
            Response.Response.NewFixedLengthResponse(Response.Status.NotFound, "text/plain", "Not Found");
    }

    /// <summary>What the server hands an interceptor about a request.</summary>
    public interface IHTTPSession : IJavaObject, IDisposable
    {
        Method Method { get; }

        /// <summary>The request's path, percent-decoded, without the query.</summary>
        string Uri { get; }
    }

    internal sealed class HTTPSession : Java.Lang.Object, IHTTPSession
    {
        public HTTPSession(Method method, string uri)
        {
            Method = method;
            Uri = uri;
        }

        public Method Method { get; }

        public string Uri { get; }
    }

    /// <summary>One accepted connection: reads a request, answers it, closes.</summary>
    public class ClientHandler : Java.Lang.Object, Java.Lang.IRunnable
    {
        private const int SocketReadTimeout = 5000;
        private readonly NanoHTTPD httpd;
        private readonly Socket socket;

        internal ClientHandler(NanoHTTPD httpd, Socket socket)
        {
            this.httpd = httpd;
            this.socket = socket;
        }

        public void Run()
        {
            try
            {
                using (var stream = new NetworkStream(socket, true))
                {
                    stream.ReadTimeout = SocketReadTimeout;
                    var reader = new StreamReader(stream, Encoding.Latin1, false);
                    var requestLine = reader.ReadLine();
                    if (string.IsNullOrEmpty(requestLine))
                        return;
                    // The headers are read to the empty line; none of them is used.
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                    }

                    var parts = requestLine.Split(' ');
                    var method = parts.Length == 3 ? Method.Lookup(parts[0]) : null;
                    Response.Response response;
                    if (method == null)
                        response = Response.Response.NewFixedLengthResponse(Response.Status.BadRequest, "text/plain", "BAD REQUEST: Syntax error.");
                    else
                    {
                        var query = parts[1].IndexOf('?');
                        var uri = global::System.Uri.UnescapeDataString(query >= 0 ? parts[1].Substring(0, query) : parts[1]);
                        try
                        {
                            response = httpd.Handle(new HTTPSession(method, uri))
                                ?? Response.Response.NewFixedLengthResponse(Response.Status.InternalError, "text/plain", "SERVER INTERNAL ERROR: Serve() returned a null response.");
                        }
                        catch (Exception e)
                        {
                            response = Response.Response.NewFixedLengthResponse(Response.Status.InternalError, "text/plain", "SERVER INTERNAL ERROR: " + e.Message);
                        }
                    }

                    using (response)
                        response.Send(stream, method == Method.Head);
                }
            }
            catch (IOException)
            {
                // the client went away or sent nothing in time
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                httpd.Closed(this);
            }
        }

        internal void Close()
        {
            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
