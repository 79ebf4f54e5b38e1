// Stand-in for NanoHTTPD's org.nanohttpd.protocols.http.response (the Java library behind the 009 binding):
// the answer to a request and its status line.
using System;
using System.IO;
using System.Text;
using Android.Runtime;

namespace Org.Nanohttpd.Protocols.Http.Response
{
    public interface IStatus : IJavaObject, IDisposable
    {
        /// <summary>The status line's text after the protocol, e.g. "200 OK".</summary>
        string Description { get; }

        int RequestStatus { get; }
    }

    /// <summary>The statuses this server answers with.</summary>
    public sealed class Status : Java.Lang.Object, IStatus
    {
        public static Status Ok { get; } = new Status(200, "OK");
        public static Status BadRequest { get; } = new Status(400, "Bad Request");
        public static Status NotFound { get; } = new Status(404, "Not Found");
        public static Status InternalError { get; } = new Status(500, "Internal Server Error");

        private readonly string description;

        private Status(int requestStatus, string description)
        {
            RequestStatus = requestStatus;
            this.description = description;
        }

        public string Description => RequestStatus + " " + description;

        public int RequestStatus { get; }
    }

    /// <summary>A status, a MIME type and the body, sent chunked (length unknown) or with its length.</summary>
    public class Response : Java.Lang.Object
    {
        private readonly IStatus status;
        private readonly string mimeType;
        private readonly Stream data;
        private readonly long contentLength;

        private Response(IStatus status, string mimeType, Stream data, long contentLength)
        {
            this.status = status;
            this.mimeType = mimeType;
            this.data = data;
            this.contentLength = contentLength;
        }

        /// <summary>The body is read from data to its end while it is sent, in chunks; data is disposed afterwards.</summary>
        public static Response NewChunkedResponse(IStatus status, string mimeType, Stream data) => new Response(status, mimeType, data, -1);

        internal static Response NewFixedLengthResponse(IStatus status, string mimeType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return new Response(status, mimeType, new MemoryStream(bytes), bytes.Length);
        }

        internal void Send(Stream output, bool headOnly)
        {
            var header = new StringBuilder();
            header.Append("HTTP/1.1 ").Append(status.Description).Append("\r\n");
            if (mimeType != null)
                header.Append("Content-Type: ").Append(mimeType).Append("\r\n");
            header.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            header.Append("Connection: close\r\n");
            header.Append(contentLength >= 0 ? "Content-Length: " + contentLength + "\r\n" : "Transfer-Encoding: chunked\r\n");
            header.Append("\r\n");
            var headerBytes = Encoding.UTF8.GetBytes(header.ToString());
            output.Write(headerBytes, 0, headerBytes.Length);

            if (!headOnly && data != null)
            {
                var buffer = new byte[16 * 1024];
                int read;
                // A stream that has nothing more may answer 0 or, like a Java stream, -1.
                while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (contentLength < 0)
                    {
                        var size = Encoding.ASCII.GetBytes(read.ToString("x") + "\r\n");
                        output.Write(size, 0, size.Length);
                    }
                    output.Write(buffer, 0, read);
                    if (contentLength < 0)
                        output.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                }
            }
            if (!headOnly && contentLength < 0)
                output.Write(Encoding.ASCII.GetBytes("0\r\n\r\n"), 0, 5);
            output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                data?.Dispose();
            base.Dispose(disposing);
        }
    }
}
