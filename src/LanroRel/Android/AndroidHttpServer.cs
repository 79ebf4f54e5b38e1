/*
 * Serves content from a local HTTP server built on NanoHTTPD, where each GET path is answered by
 * the ResolveContent delegate the caller sets. Init fills the shared MIME table, registers the
 * server as its own request interceptor and starts listening on a port the system picks, which
 * Port then reports. For each GET, Handle starts PopulateStream in the background and blocks the
 * server thread until AsyncStreamResult is fully buffered in memory, then sends it as a chunked
 * response. CustomInputStream is a separate byte queue exposed as a Java input stream.
 */
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Org.Nanohttpd.Protocols.Http;
using Org.Nanohttpd.Protocols.Http.Request;
using CyriLia.Framework;
using LanroRel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Org.Nanohttpd.Protocols.Http.Response;

namespace LanroRel.Android
{
   [Preserve(AllMembers = true)]
   [IxvelioModuleAttributeIoC(SpecificType = typeof(INativeHttpServer))]
   public class AndroidHttpServer : Org.Nanohttpd.Webserver.SimpleWebServer ,INativeHttpServer, Org.Nanohttpd.Util.IHandler
    { 

      public AndroidHttpServer() : base("127.0.0.1", 0, new List<Java.IO.File>(), true)
      {
         
      }

      /// <summary>
      /// Used by the Xamarin runtime when it wraps an existing Java instance of this class.
      /// </summary>
      public AndroidHttpServer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
      {
      }

      protected override void Dispose(bool disposing)
      {
         // Disposing closes the port, so a closed reader or video leaves no server listening.
         if (disposing)
            Stop();
         base.Dispose(disposing);
      }

      public override void Init()
      {
         // MIME types and the interceptor are set up before Start, so the first request already
         // sees both.
         base.Init();
         RegisterMimeType();
         RegisterInterceptor(); 
         Start();
      }

      private void RegisterMimeType()
      {
         // The table is static and shared, so a second server finds it filled and does not add the
         // same extensions again.
         if (NanoHTTPD.MimeTypes().Count > 0)
         {
            return;
         }
            const string mimes = "xhtml=application/xhtml+xml\n" +
                             "css=text/css\n" +
                             "htm=text/html\n" +
                             "html=text/html\n" +
                             "xml=text/xml\n" +
                             "java=text/x-java-source, text/java\n" +
                             "md=text/plain\n" +
                             "txt=text/plain\n" +
                             "asc=text/plain\n" +
                             "gif=image/gif\n" +
                             "jpg=image/jpeg\n" +
                             "jpeg=image/jpeg\n" +
                             "png=image/png\n" +
                             "svg=image/svg+xml\n" +
                             "mp3=audio/mpeg\n" +
                             "m3u=audio/mpeg-url\n" +
                             "mp4=video/mp4\n" +
                             "ogv=video/ogg\n" +
                             "flv=video/x-flv\n" +
                             "mov=video/quicktime\n" +
                             "swf=application/x-shockwave-flash\n" +
                             "js=application/javascript\n" +
                             "pdf=application/pdf\n" +
                             "doc=application/msword\n" +
                             "ogg=application/x-ogg\n" +
                             "zip=application/octet-stream\n" +
                             "exe=application/octet-stream\n" +
                             "class=application/octet-stream\n" +
                             "m3u8=application/vnd.apple.mpegurl\n" +
                             "ts=video/mp2t";
            var arr = mimes.Split('\n');
            foreach (var item in arr)
            {
                // Each line is split at '=' into extension and type, so the java entry keeps its
                // comma-separated value as one string.
                var t = item.Split('=');
             NanoHTTPD.MimeTypes().Add(t[0], t[1]);
            }
            }

      private void RegisterInterceptor()
      {
          AddHTTPInterceptor(this);
      }

      /// <summary>
      /// Reports the port the system assigned, for example 43127, rather than the 0 given to the
      /// constructor.
      /// </summary>
      public string Port => ListeningPort.ToString();
        /// <summary>
        /// Maps a request URI such as /page.html to its content. A null stream or a thrown
        /// exception makes Handle decline the request.
        /// </summary>
        public Func<string, Task<System.IO.Stream>> ResolveContent { get; set; }
        

        Java.Lang.Object Org.Nanohttpd.Util.IHandler.Handle(Java.Lang.Object p0)
        {
            var session = p0 as IHTTPSession;
            // Anything that is not a session, and every method other than GET, is declined with
            // null so that the base server handles it.
            if (session == null)
                return null;
            if(session.Method != Method.Get)
                return null;
            var stream = new AsyncStreamResult();
            // Chosen by the URI's extension from the table that RegisterMimeType fills.
            var cType = NanoHTTPD.GetMimeTypeForFile(session.Uri);
            // The response wraps the stream before any content exists. It is returned only after
            // the stream is complete and rewound.
            var response = Response.NewChunkedResponse(Status.Ok, cType,stream);
            // PopulateStream is async void, so this call returns at its first await while
            // resolving goes on elsewhere.
            PopulateStream(stream,session.Uri);
            // Waits until the content is resolved: without content the request is left to the base
            // web server, which answers 404.
            if (!stream.WaitForContent())
                return null;
            return response;
        }

        private async void PopulateStream(AsyncStreamResult stream,string uri)
        {
            try
            {
                
                // ConfigureAwait(false) keeps the continuations off the server thread, which is
                // blocked in WaitForContent.
                using (var content = await ResolveContent(uri).ConfigureAwait(false))
                {
                    if (content == null)
                    {
                        stream.Missing = true;
                        return;
                    }
                    // The whole content is buffered in memory before any of it is sent.
                    await content.CopyToAsync(stream).ConfigureAwait(false);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                stream.Missing = true;
            }
            finally
            {
                // Set in finally so a waiting reader is released even when resolving or copying
                // throws; after a failure the request is answered 404.
                stream.Completed = true;
            }
        }
    } 

    /// <summary>
    /// In-memory buffer that PopulateStream fills and the chunked response reads. Readers block
    /// until Completed is set.
    /// </summary>
    public class AsyncStreamResult : System.IO.MemoryStream
    {
        private volatile bool completed = false;
        /// <summary>
        /// Once signalled it is never reset, so later waits return at once.
        /// </summary>
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();

        /// <summary>
        /// Set when ResolveContent gave no content for the path, or failed.
        /// </summary>
        public bool Missing { get; set; }

        /// <summary>
        /// Blocks until Completed is set; true when there is content to send.
        /// </summary>
        public bool WaitForContent()
        {
            done.Wait();
            return !Missing;
        }

        public bool Completed
        {
            get { return completed; }
            set
            {
                // Rewinds to the first byte because the writes left the position at the end.
                Seek(0, System.IO.SeekOrigin.Begin);
                completed = value;
                if (value)
                    done.Set();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Blocks the reading thread until the writer finishes. After that, reads go straight
            // to the buffered bytes.
            while (!Completed)
            {
                done.Wait();
            }

            if (CanRead)
            {
                var result = base.Read(buffer, offset, count);
                return result;
            }

            return -1;
        }
    }

    /// <summary>
    /// Java input stream over an in-memory byte queue that Insert appends to.
    /// </summary>
    public class CustomInputStream : Java.IO.InputStream
    {
        private SemaphoreSlim semaphore { get; set; }

        public CustomInputStream()
        {
            semaphore = new SemaphoreSlim(1);
            Bytes = new Queue<byte>();
        }
        public async Task Insert(byte[] b, int count)
        {
            // The single-slot semaphore lets only one Insert enqueue at a time, so bytes from two
            // calls are not interleaved.
            await semaphore.WaitAsync();
            for (int i = 0; i < count; i++)
            {
                Bytes.Enqueue(b[i]);
            }
            semaphore.Release();
        }

        public override int Read()
        {
            // On an empty queue Dequeue throws instead of waiting for bytes.
            var i = Bytes.Dequeue();
            return i;
        }

        public bool StreamCompleted { get; set; } = false;
        public Queue<byte> Bytes { get; set; }
        public override int Available()
        {
            // Returns -1 once completed and drained and 0 while still open, whatever is queued. It
            // gives the queue length only after completion, so a completed stream with 5 bytes
            // left gives 5.
            if(StreamCompleted == true && Bytes.Count ==0)
                return -1;
            if (!StreamCompleted)
                return 0;

            return Bytes.Count;
        }
    }
}
