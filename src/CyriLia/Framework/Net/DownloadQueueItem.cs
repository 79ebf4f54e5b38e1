/*
 * Holds one queued download: its arguments, request times, content length, failure count and the
 * stream attached to it. Equality and hashing use the text of StartRequest together with
 * Args.HashToken. Two items with the same start time text and token therefore count as the same
 * entry in hashed collections.
 */
using System;
using System.IO;

namespace CyriLia.Framework.Net
{
    public class DownloadQueueItem
    {
        private Stream stream = null;
        public DateTime CreateRequest { get; set; }
        public DateTime StartRequest { get; set; }

        public IDownloadArgs Args { get; set; }

        public Int64 ContentLenght { get; set; }

        public Stream Stream
        {
            get
            {
                return this.stream;
            }
            set
            {
                // Assigning a new stream closes and disposes the previous one, so the item owns
                // its stream; assigning null releases the current stream.
                if (this.stream != null)
                {
                    this.stream.Close();
                    this.stream.Dispose();
                }
                this.stream = value;
            }
        }

        public int Failures { get; set; }

        public override bool Equals(object obj)
        {
            // The as cast yields null for objects of another type, so comparing with them returns
            // false.
            var item = (obj as DownloadQueueItem);
            if (item == null)
            {
                return false;
            }

            // Equality compares StartRequest as text together with Args.HashToken, matching
            // the values used by GetHashCode.
            return this.StartRequest.ToString().Equals(item.StartRequest.ToString())
                && Object.Equals(this.Args == null ? null : (object)this.Args.HashToken,
                                 item.Args == null ? null : (object)item.Args.HashToken);
        }

        public override int GetHashCode()
        {
            // Formats the same two values that Equals compares, so equal items produce equal hash
            // codes.
            return String.Format("{0}-{1}", this.StartRequest, this.Args.HashToken).GetHashCode();
        }
    }
}
