// Stand-in for NanoHTTPD's org.nanohttpd.webserver.SimpleWebServer (the Java library behind the 009 binding):
// serves the files under its root folders; anything else is 404. As upstream, the constructor calls Init().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using Org.Nanohttpd.Protocols.Http;
using Org.Nanohttpd.Protocols.Http.Request;

namespace Org.Nanohttpd.Webserver
{
    public class SimpleWebServer : NanoHTTPD
    {
        private readonly List<Java.IO.File> rootDirs = new List<Java.IO.File>();

        protected SimpleWebServer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public SimpleWebServer(string host, int port, IList<Java.IO.File> wwwroots, bool quiet) : base(host, port)
        {
            rootDirs.AddRange(wwwroots ?? new List<Java.IO.File>());
            Init();
        }

        /// <summary>Called by the constructor: where a subclass sets itself up.</summary>
        public virtual void Init() { }

        protected override Protocols.Http.Response.Response Serve(IHTTPSession session)
        {
            if (session.Method == Method.Get || session.Method == Method.Head)
            {
                foreach (var root in rootDirs)
                {
                    var rootPath = Path.GetFullPath(root.AbsolutePath);
                    var path = Path.GetFullPath(Path.Combine(rootPath, session.Uri.TrimStart('/')));
                    // Nothing outside a root is served.
                    if (path.StartsWith(rootPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(path))
                        return Protocols.Http.Response.Response.NewChunkedResponse(Protocols.Http.Response.Status.Ok, GetMimeTypeForFile(path), File.OpenRead(path));
                }
            }
            return base.Serve(session);
        }
    }
}
