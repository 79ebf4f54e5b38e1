// Stand-in for the rest of NanoHTTPD (the Java library behind the 009 binding) that the server or the binding's own
// classes need: the interceptor interface, the cookie type the binding's CookieHandler takes, and the interfaces the
// binding's DefaultAsyncRunner and DefaultTempFile implement. (009's WebServerPluginNanohttpd.cs declares these too,
// with IHTTPSession and IStatus: the server must see them, so they live here and that file is left out.)
using System;
using System.IO;
using Android.Runtime;

namespace Org.Nanohttpd.Util
{
    public interface IHandler : IJavaObject, IDisposable
    {
        /// <summary>The answer to p0, or null to leave it to the next handler.</summary>
        Java.Lang.Object Handle(Java.Lang.Object p0);
    }
}

namespace Org.Nanohttpd.Protocols.Http.Content
{
    /// <summary>A cookie; nothing in this stand-in makes one.</summary>
    public class Cookie : Java.Lang.Object
    {
    }
}

namespace Org.Nanohttpd.Protocols.Http.Threading
{
    public interface IAsyncRunner : IJavaObject, IDisposable
    {
        void CloseAll();

        void Closed(ClientHandler p0);

        void Exec(ClientHandler p0);
    }
}

namespace Org.Nanohttpd.Protocols.Http.Tempfiles
{
    public interface ITempFile : IJavaObject, IDisposable
    {
        string Name { get; }

        void Delete();

        Stream Open();
    }
}
