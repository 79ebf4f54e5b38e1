// Stand-in for the Android host's Java.Util(.Concurrent), Java.Net and Javax.Net.Ssl: iterators, a thread pool over .NET tasks,
// and the socket/TLS types that bindings name. There is no Java networking behind them: creating a socket throws NotSupportedException.
using System;
using System.Threading.Tasks;
using Android.Runtime;

namespace Java.Util
{
    public interface IIterator : IJavaObject { }
}

namespace Java.Util.Concurrent
{
    public interface IExecutorService : IJavaObject
    {
        void Execute(Java.Lang.IRunnable command);
    }

    public static class Executors
    {
        public static IExecutorService NewCachedThreadPool() => new TaskExecutor();

        private sealed class TaskExecutor : Java.Lang.Object, IExecutorService
        {
            /// <summary>
            /// An exception from Run only faults the discarded task and is lost; in a Java pool
            /// thread it goes to the uncaught-exception handler.
            /// </summary>
            public void Execute(Java.Lang.IRunnable command) => Task.Run(command.Run);
        }
    }
}

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        protected InetAddress(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Socket : Java.Lang.Object
    {
        public Socket() => throw new NotSupportedException("Java sockets do not exist here; use System.Net.Sockets.");
        protected Socket(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class HttpURLConnection : Java.Lang.Object
    {
        protected HttpURLConnection(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Javax.Net
{
    public abstract class SocketFactory : Java.Lang.Object
    {
        protected SocketFactory() { }
        public abstract Java.Net.Socket CreateSocket(string host, int port);
        public abstract Java.Net.Socket CreateSocket(string host, int port, Java.Net.InetAddress localHost, int localPort);
        public abstract Java.Net.Socket CreateSocket(Java.Net.InetAddress host, int port);
        public abstract Java.Net.Socket CreateSocket(Java.Net.InetAddress address, int port, Java.Net.InetAddress localAddress, int localPort);
        /// <summary>
        /// Java's SocketFactory.createSocket() throws SocketException, not NotSupportedException.
        /// </summary>
        public virtual Java.Net.Socket CreateSocket() => throw new NotSupportedException("Java sockets do not exist here; use System.Net.Sockets.");
    }
}

namespace Javax.Net.Ssl
{
    public abstract class SSLSocketFactory : Javax.Net.SocketFactory
    {
        protected SSLSocketFactory() { }

        /// <summary>The platform's factory: it knows the usual protocol names but makes no socket.</summary>
        public static Javax.Net.SocketFactory Default { get; } = new NoSockets();

        public abstract string[] GetDefaultCipherSuites();
        public abstract string[] GetSupportedCipherSuites();
        public abstract Java.Net.Socket CreateSocket(Java.Net.Socket s, string host, int port, bool autoClose);

        private sealed class NoSockets : SSLSocketFactory
        {
            private static Java.Net.Socket None() => throw new NotSupportedException("Java sockets do not exist here; use System.Net.Sockets.");
            /// <summary>
            /// A fixed pair, which GetSupportedCipherSuites repeats; Android's factory reports the
            /// suites its TLS provider enables and supports.
            /// </summary>
            public override string[] GetDefaultCipherSuites() => new[] { "TLS_AES_128_GCM_SHA256", "TLS_AES_256_GCM_SHA384" };
            public override string[] GetSupportedCipherSuites() => GetDefaultCipherSuites();
            public override Java.Net.Socket CreateSocket(string host, int port) => None();
            public override Java.Net.Socket CreateSocket(string host, int port, Java.Net.InetAddress localHost, int localPort) => None();
            public override Java.Net.Socket CreateSocket(Java.Net.InetAddress host, int port) => None();
            public override Java.Net.Socket CreateSocket(Java.Net.InetAddress address, int port, Java.Net.InetAddress localAddress, int localPort) => None();
            public override Java.Net.Socket CreateSocket(Java.Net.Socket s, string host, int port, bool autoClose) => None();
        }
    }

    public abstract class SSLSocket : Java.Net.Socket
    {
        protected SSLSocket(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract string[] GetSupportedProtocols();
        public abstract void SetEnabledProtocols(string[] protocols);
    }

    public abstract class HttpsURLConnection : Java.Net.HttpURLConnection
    {
        protected HttpsURLConnection(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual SSLSocketFactory SSLSocketFactory { get; set; }
    }
}
