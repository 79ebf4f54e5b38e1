/*
 * Wraps the platform's default SSL socket factory so that every socket it hands out has all of its
 * supported protocols enabled, not just the default enabled set. Cipher suite queries pass
 * straight through to the wrapped factory. CustomAndroidClient installs it only on pre-Lollipop
 * HTTPS connections.
 */
namespace DraleTo.Android
{
    using Java.Net;

    using Javax.Net.Ssl;

    public class CustomTlsSslSocketFactory : SSLSocketFactory
    {
        /// <summary>
        /// Every method delegates to this default factory; the subclass only adjusts each socket
        /// after it is created.
        /// </summary>
        private readonly SSLSocketFactory factory = (SSLSocketFactory)Default;

        public override string[] GetDefaultCipherSuites()
        {
            return this.factory.GetDefaultCipherSuites();
        }

        public override string[] GetSupportedCipherSuites()
        {
            return this.factory.GetSupportedCipherSuites();
        }

        public override Socket CreateSocket(InetAddress address, int port, InetAddress localAddress, int localPort)
        {
            var result = (SSLSocket)this.factory.CreateSocket(address, port, localAddress, localPort);
            // Enabling the full supported list widens the protocol versions offered during the
            // handshake; the cast throws if the wrapped factory returns a socket that is not an
            // SSLSocket.
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }

        public override Socket CreateSocket(InetAddress host, int port)
        {
            var result = (SSLSocket)this.factory.CreateSocket(host, port);
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }

        public override Socket CreateSocket(string host, int port, InetAddress localHost, int localPort)
        {
            var result = (SSLSocket)this.factory.CreateSocket(host, port, localHost, localPort);
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }

        public override Socket CreateSocket(string host, int port)
        {
            var result = (SSLSocket)this.factory.CreateSocket(host, port);
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }

        public override Socket CreateSocket(Socket s, string host, int port, bool autoClose)
        {
            var result = (SSLSocket)this.factory.CreateSocket(s, host, port, autoClose);
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            this.factory.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// An unconnected socket gets the same protocol list now, so the list is already in place
        /// when it later connects and handshakes.
        /// </summary>
        public override Socket CreateSocket()
        {
            var result = (SSLSocket)this.factory.CreateSocket();
            result.SetEnabledProtocols(result.GetSupportedProtocols());
            return result;
        }
    }
}
