/*
 * Declares C# binding interfaces over Java types of the NanoHTTPD HTTP server library, so .NET
 * code on Android can call Java objects of these types or implement them. Each member carries a
 * Register attribute with the Java member name, its JNI type descriptor and a connector naming a
 * handler on an invoker type, which the Android runtime uses to route calls across JNI. Java maps
 * appear as IDictionary, Java streams as System.IO.Stream, and Java generic type parameters are
 * erased to Java.Lang.Object. Every interface extends IJavaObject and IDisposable, so an instance
 * wraps a Java object handle and can be disposed.
 */
using Org.Nanohttpd.Protocols.Http;
using Org.Nanohttpd.Protocols.Http.Response;
using Org.Nanohttpd.Webserver;
using Java.IO;
using System.Collections.Generic;
using Java.Interop;
using Java.Lang;

namespace Org.Nanohttpd.Protocols.Http {
    // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http']/interface[@name='IHTTPSession']"
    [global::Android.Runtime.Register ("org/nanohttpd/protocols/http/IHTTPSession", "", "Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker")]
    public interface IHTTPSession : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        /// <summary>
        /// Read-only, as only a getter is registered; the descriptor means no arguments and a
        /// CookieHandler result, bound to the Java getCookies method.
        /// </summary>
        global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler Cookies {
            [global::Android.Runtime.Register ("getCookies", "()Lorg/nanohttpd/protocols/http/content/CookieHandler;", "GetGetCookiesHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// The getter descriptor returns a raw java.util.Map, and the binding presents it as string
        /// to string, so .NET code sees one value per header name.
        /// </summary>
        System.Collections.Generic.IDictionary<string, string> Headers {
            [global::Android.Runtime.Register ("getHeaders", "()Ljava/util/Map;", "GetGetHeadersHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// The Java method returns java.io.InputStream, which the binding surfaces as
        /// System.IO.Stream, so reads go through the wrapper to the Java stream.
        /// </summary>
        System.IO.Stream InputStream {
            [global::Android.Runtime.Register ("getInputStream", "()Ljava/io/InputStream;", "GetGetInputStreamHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// The result is the bound request Method type named in the descriptor, not a C# value
        /// type.
        /// </summary>
        global::Org.Nanohttpd.Protocols.Http.Request.Method Method {
            [global::Android.Runtime.Register ("getMethod", "()Lorg/nanohttpd/protocols/http/request/Method;", "GetGetMethodHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// Unlike Parms, each name maps to an IList of strings, which leaves room for a name that
        /// occurs more than once, as in ?a=1&amp;a=2.
        /// </summary>
        System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<string>> Parameters {
            [global::Android.Runtime.Register ("getParameters", "()Ljava/util/Map;", "GetGetParametersHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// Headers, Parameters and Parms share the descriptor ()Ljava/util/Map;, so the JNI
        /// signature does not tell them apart; only the C# element types differ, here one string
        /// per name.
        /// </summary>
        System.Collections.Generic.IDictionary<string, string> Parms {
            [global::Android.Runtime.Register ("getParms", "()Ljava/util/Map;", "GetGetParmsHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// A java.lang.String result; a Java null arrives as a null C# string.
        /// </summary>
        string QueryParameterString {
            [global::Android.Runtime.Register ("getQueryParameterString", "()Ljava/lang/String;", "GetGetQueryParameterStringHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        string RemoteHostName {
            [global::Android.Runtime.Register ("getRemoteHostName", "()Ljava/lang/String;", "GetGetRemoteHostNameHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        /// <summary>
        /// Like RemoteHostName this returns the Java string as is, with no parsing on the .NET
        /// side.
        /// </summary>
        string RemoteIpAddress {
            [global::Android.Runtime.Register ("getRemoteIpAddress", "()Ljava/lang/String;", "GetGetRemoteIpAddressHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }
        string Uri {
            [global::Android.Runtime.Register ("getUri", "()Ljava/lang/String;", "GetGetUriHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")] get;
        }

        /// <summary>
        /// The ()V descriptor means no arguments and no return value, so the call reports nothing
        /// back to .NET except through a thrown exception.
        /// </summary>
        [global::Android.Runtime.Register ("execute", "()V", "GetExecuteHandler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")]
        void Execute ();

        /// <summary>
        /// Void return, so the single Map argument is the only data passed in and any outcome is
        /// seen through side effects or an exception.
        /// </summary>
        [global::Android.Runtime.Register ("parseBody", "(Ljava/util/Map;)V", "GetParseBody_Ljava_util_Map_Handler:Org.Nanohttpd.Protocols.Http.IHTTPSessionInvoker, LanroRel.Core.Android")]
        void ParseBody (System.Collections.Generic.IDictionary<string, string> p0);

    }
}
namespace Org.Nanohttpd.Protocols.Http.Response{
    // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http.response']/interface[@name='IStatus']"
    [global::Android.Runtime.Register ("org/nanohttpd/protocols/http/response/IStatus", "", "Org.Nanohttpd.Protocols.Http.Response.IStatusInvoker")]
    public interface IStatus : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        /// <summary>
        /// Text from getDescription, paired with the numeric status below.
        /// </summary>
        string Description {
            [global::Android.Runtime.Register ("getDescription", "()Ljava/lang/String;", "GetGetDescriptionHandler:Org.Nanohttpd.Protocols.Http.Response.IStatusInvoker, LanroRel.Core.Android")] get;
        }
        int RequestStatus {
            [global::Android.Runtime.Register ("getRequestStatus", "()I", "GetGetRequestStatusHandler:Org.Nanohttpd.Protocols.Http.Response.IStatusInvoker, LanroRel.Core.Android")] get;
        }
    }
}
namespace Org.Nanohttpd.Protocols.Http.Tempfiles{
        // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/interface[@name='ITempFile']"
    [global::Android.Runtime.Register ("org/nanohttpd/protocols/http/tempfiles/ITempFile", "", "Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileInvoker")]
    public interface ITempFile : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {

        string Name {
            [global::Android.Runtime.Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler:Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileInvoker, LanroRel.Core.Android")] get;
        }

        /// <summary>
        /// Returns nothing, so a .NET caller learns of a failure only through a thrown exception.
        /// </summary>
        [global::Android.Runtime.Register ("delete", "()V", "GetDeleteHandler:Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileInvoker, LanroRel.Core.Android")]
        void Delete ();

        /// <summary>
        /// The Java method returns java.io.OutputStream, bound here as a writable System.IO.Stream.
        /// </summary>
        [global::Android.Runtime.Register ("open", "()Ljava/io/OutputStream;", "GetOpenHandler:Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileInvoker, LanroRel.Core.Android")]
        System.IO.Stream Open ();

    }

    // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/interface[@name='ITempFileManager']"
    [global::Android.Runtime.Register ("org/nanohttpd/protocols/http/tempfiles/ITempFileManager", "", "Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileManagerInvoker")]
    public interface ITempFileManager : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        
        /// <summary>
        /// Takes no argument, so it acts on state the Java manager keeps rather than on a file
        /// passed in.
        /// </summary>
        [global::Android.Runtime.Register ("clear", "()V", "GetClearHandler:Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileManagerInvoker, LanroRel.Core.Android")]
        void Clear ();
        
        /// <summary>
        /// Returns the ITempFile binding declared above, so the Java result is wrapped in that
        /// interface; the string argument goes to Java as java.lang.String.
        /// </summary>
        [global::Android.Runtime.Register ("createTempFile", "(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/tempfiles/ITempFile;", "GetCreateTempFile_Ljava_lang_String_Handler:Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFileManagerInvoker, LanroRel.Core.Android")]
        ITempFile CreateTempFile (string p0);

    }

}
namespace Org.Nanohttpd.Protocols.Http.Threading{
        // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/interface[@name='IAsyncRunner']"
    [global::Android.Runtime.Register ("org/nanohttpd/protocols/http/threading/IAsyncRunner", "", "Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunnerInvoker")]
    public interface IAsyncRunner : global::Android.Runtime.IJavaObject, global::System.IDisposable {

        /// <summary>
        /// No arguments and a void return, unlike Exec and Closed, which each name one client.
        /// </summary>
        [global::Android.Runtime.Register ("closeAll", "()V", "GetCloseAllHandler:Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunnerInvoker, LanroRel.Core.Android")]
        void CloseAll ();

        /// <summary>
        /// Takes the bound ClientHandler class, a concrete type per the descriptor rather than an
        /// interface.
        /// </summary>
        [global::Android.Runtime.Register ("closed", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V", "GetClosed_Lorg_nanohttpd_protocols_http_ClientHandler_Handler:Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunnerInvoker, LanroRel.Core.Android")]
        void Closed (global::Org.Nanohttpd.Protocols.Http.ClientHandler p0);

        /// <summary>
        /// Same single ClientHandler argument and void return as Closed.
        /// </summary>
        [global::Android.Runtime.Register ("exec", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V", "GetExec_Lorg_nanohttpd_protocols_http_ClientHandler_Handler:Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunnerInvoker, LanroRel.Core.Android")]
        void Exec (global::Org.Nanohttpd.Protocols.Http.ClientHandler p0);
    }
}
namespace Org.Nanohttpd.Util{

        /// <summary>
        /// JavaTypeParameters records Java's T, but C# sees a non-generic interface; the type
        /// argument exists only as metadata.
        /// </summary>
        [global::Android.Runtime.Register ("org/nanohttpd/util/IFactory", "", "Org.Nanohttpd.Util.IFactoryInvoker")]
    [global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
    public interface IFactory : global::Android.Runtime.IJavaObject, global::System.IDisposable
    
    {

        // Because T is erased, Create returns Java.Lang.Object, and callers cast or use JavaCast
        // to reach the concrete bound type.
        [global::Android.Runtime.Register ("create", "()Ljava/lang/Object;", "GetCreateHandler:Org.Nanohttpd.Util.IFactoryInvoker, LanroRel.Core.Android")]
        global::Java.Lang.Object Create ();
        
    }
        /// <summary>
        /// Records T and the bounded E extends java.lang.Throwable; C# has no checked exceptions,
        /// so E appears only here and a Java throw surfaces as a .NET exception at the call.
        /// </summary>
        [global::Android.Runtime.Register ("org/nanohttpd/util/IFactoryThrowing", "", "Org.Nanohttpd.Util.IFactoryThrowingInvoker")]
    [global::Java.Interop.JavaTypeParameters (new string [] {"T","E extends java.lang.Throwable"})]
    public interface IFactoryThrowing : global::Android.Runtime.IJavaObject, global::System.IDisposable
    
    {

        // Same descriptor as IFactory.Create; only the registered Java interface differs.
        [global::Android.Runtime.Register ("create", "()Ljava/lang/Object;", "GetCreateHandler:Org.Nanohttpd.Util.IFactoryThrowingInvoker, LanroRel.Core.Android")]
        global::Java.Lang.Object Create ();
        
    }

    // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.util']/interface[@name='IHandler']"
    [global::Android.Runtime.Register ("org/nanohttpd/util/IHandler", "", "Org.Nanohttpd.Util.IHandlerInvoker")]
    [global::Java.Interop.JavaTypeParameters (new string [] {"I","O"})]
    public interface IHandler : global::Android.Runtime.IJavaObject, global::System.IDisposable
    
    {

        [global::Android.Runtime.Register ("handle", "(Ljava/lang/Object;)Ljava/lang/Object;", "GetHandle_Ljava_lang_Object_Handler:Org.Nanohttpd.Util.IHandlerInvoker, LanroRel.Core.Android")]
        global::Java.Lang.Object Handle (global::Java.Lang.Object p0);

    }
}

namespace Org.Nanohttpd.Webserver{
        // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.webserver']/interface[@name='WebServerPlugin']"
    [global::Android.Runtime.Register ("org/nanohttpd/webserver/WebServerPlugin", "", "Org.Nanohttpd.Webserver.IWebServerPluginInvoker")]
    public interface IWebServerPlugin : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {

        /// <summary>
        /// The descriptor ends in Z, a Java boolean mapped to bool; the file argument is the bound
        /// Java.IO.File, not a .NET file type.
        /// </summary>
        [global::Android.Runtime.Register ("canServeUri", "(Ljava/lang/String;Ljava/io/File;)Z", "GetCanServeUri_Ljava_lang_String_Ljava_io_File_Handler:Org.Nanohttpd.Webserver.IWebServerPluginInvoker, LanroRel.Core.Android")]
        bool CanServeUri (string p0, global::Java.IO.File p1);

        /// <summary>
        /// Takes a string map and returns void, so it yields no result to check.
        /// </summary>
        [global::Android.Runtime.Register ("initialize", "(Ljava/util/Map;)V", "GetInitialize_Ljava_util_Map_Handler:Org.Nanohttpd.Webserver.IWebServerPluginInvoker, LanroRel.Core.Android")]
        void Initialize (global::System.Collections.Generic.IDictionary<string, string> p0);

        /// <summary>
        /// The five descriptor arguments, String, Map, IHTTPSession, File, String, match p0 through
        /// p4 in order; the session is the IHTTPSession binding above, so an implementation can
        /// read headers and parameters from it.
        /// </summary>
        [global::Android.Runtime.Register ("serveFile", "(Ljava/lang/String;Ljava/util/Map;Lorg/nanohttpd/protocols/http/IHTTPSession;Ljava/io/File;Ljava/lang/String;)Lorg/nanohttpd/protocols/http/response/Response;", "GetServeFile_Ljava_lang_String_Ljava_util_Map_Lorg_nanohttpd_protocols_http_IHTTPSession_Ljava_io_File_Ljava_lang_String_Handler:Org.Nanohttpd.Webserver.IWebServerPluginInvoker, LanroRel.Core.Android")]
        global::Org.Nanohttpd.Protocols.Http.Response.Response ServeFile (string p0, global::System.Collections.Generic.IDictionary<string, string> p1, global::Org.Nanohttpd.Protocols.Http.IHTTPSession p2, global::Java.IO.File p3, string p4);
    }

    // Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.webserver']/interface[@name='WebServerPluginInfo']"
    [global::Android.Runtime.Register ("org/nanohttpd/webserver/WebServerPluginInfo", "", "Org.Nanohttpd.Webserver.IWebServerPluginInfoInvoker")]
    public interface IWebServerPluginInfo : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {

        /// <summary>
        /// The descriptor [Ljava/lang/String; is a Java String array, returned as a C# string[].
        /// </summary>
        [global::Android.Runtime.Register ("getIndexFilesForMimeType", "(Ljava/lang/String;)[Ljava/lang/String;", "GetGetIndexFilesForMimeType_Ljava_lang_String_Handler:Org.Nanohttpd.Webserver.IWebServerPluginInfoInvoker, LanroRel.Core.Android")]
        string[] GetIndexFilesForMimeType (string p0);

        /// <summary>
        /// No arguments; returns a Java String array as string[].
        /// </summary>
        [global::Android.Runtime.Register ("getMimeTypes", "()[Ljava/lang/String;", "GetGetMimeTypesHandler:Org.Nanohttpd.Webserver.IWebServerPluginInfoInvoker, LanroRel.Core.Android")]
        string[] GetMimeTypes ();

        /// <summary>
        /// Returns the IWebServerPlugin binding above, so the result can be called through
        /// CanServeUri, Initialize and ServeFile.
        /// </summary>
        [global::Android.Runtime.Register ("getWebServerPlugin", "(Ljava/lang/String;)Lorg/nanohttpd/webserver/WebServerPlugin;", "GetGetWebServerPlugin_Ljava_lang_String_Handler:Org.Nanohttpd.Webserver.IWebServerPluginInfoInvoker, LanroRel.Core.Android")]
        global::Org.Nanohttpd.Webserver.IWebServerPlugin GetWebServerPlugin (string p0);
    }
}
