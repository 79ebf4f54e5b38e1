/*
 * Wraps a stream, passes every call through to it, and reports the inner stream's length after
 * each Write, which can drive progress updates. Disposing the adapter also disposes the wrapped
 * stream.
 */
using System;
using System.IO;
using Android.Runtime;

namespace DraleTo
{
	[Preserve (AllMembers = true)]
	public class StreamAdapter : Stream
	{
		private Stream stream;
		/// <summary>
		/// Called after every Write with the inner Length, which throws NotSupportedException on
		/// streams that cannot seek.
		/// </summary>
		public Action<long> LengthUpdated;

		public StreamAdapter(Stream stream)
		{
			this.stream = stream;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			LengthUpdated = null;
			stream.Dispose();
			// Stream.Null makes later calls no-ops instead of reaching the disposed stream.
			stream = Stream.Null;
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
			if (LengthUpdated != null) LengthUpdated(stream.Length);
		}

		public override bool CanRead { get { return stream.CanRead; } }

		public override bool CanSeek { get { return stream.CanSeek; } }

		public override bool CanWrite { get { return stream.CanWrite; } }

		public override long Length { get { return stream.Length; } }

		public override long Position
		{
			get { return stream.Position; }
			set { stream.Position = value; }
		}
	}

}
