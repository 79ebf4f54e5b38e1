/*
 * Lets an Android media player read from a .NET Stream. Size reports the stream length, and each
 * ReadAt seeks before reading, so the stream must support Length and Seek. After Dispose the
 * stream is replaced by Stream.Null, whose length is 0.
 */
using Android.Media;
using System.IO;
using Stream = System.IO.Stream;

namespace CyriLia.Framework.Utils
{
    public class CustomMediaDataSource : MediaDataSource
    {
        private Stream Data { get; set; }

        public CustomMediaDataSource(Stream stream)
        {
            Data = stream;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Data?.Dispose();

            Data = Stream.Null;
        }

        public override long Size => Data.Length;

        public override int ReadAt(long position, byte[] buffer, int offset, int size)
        {
            // -1 tells the media framework that the end of the data has been reached.
            if (position >= Data.Length)
                return -1;
            Data.Seek(position, SeekOrigin.Begin);
            return Data.Read(buffer, offset, size);
        }

        public override void Close()
        {
            Data?.Close();
        }
    }
}
