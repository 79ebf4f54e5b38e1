// Stand-in for NanoHTTPD's org.nanohttpd.protocols.http.request.Method (the Java library behind the 009 binding):
// the request methods, one instance each, so they compare by reference as the Java enum does.
using System.Linq;

namespace Org.Nanohttpd.Protocols.Http.Request
{
    public sealed class Method : Java.Lang.Object
    {
        public static Method Get { get; } = new Method("GET");
        public static Method Put { get; } = new Method("PUT");
        public static Method Post { get; } = new Method("POST");
        public static Method Delete { get; } = new Method("DELETE");
        public static Method Head { get; } = new Method("HEAD");
        public static Method Options { get; } = new Method("OPTIONS");
        public static Method Trace { get; } = new Method("TRACE");
        public static Method Connect { get; } = new Method("CONNECT");
        public static Method Patch { get; } = new Method("PATCH");
        public static Method Propfind { get; } = new Method("PROPFIND");
        public static Method Proppatch { get; } = new Method("PROPPATCH");
        public static Method Mkcol { get; } = new Method("MKCOL");
        public static Method Move { get; } = new Method("MOVE");
        public static Method Copy { get; } = new Method("COPY");
        public static Method Lock { get; } = new Method("LOCK");
        public static Method Unlock { get; } = new Method("UNLOCK");

        private static readonly Method[] values = { Get, Put, Post, Delete, Head, Options, Trace, Connect, Patch, Propfind, Proppatch, Mkcol, Move, Copy, Lock, Unlock };

        private readonly string name;

        private Method(string name) { this.name = name; }

        /// <summary>The method named by a request line's first word, or null when there is none such.</summary>
        public static Method Lookup(string method) => values.FirstOrDefault(m => m.name == method);

        public override string ToString() => name;
    }
}
