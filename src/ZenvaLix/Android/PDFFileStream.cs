/*
 * Passes the native engine's byte-level callbacks on to one wrapped Stream, and closes that stream
 * on Dispose only when autoCloseStream is set, as the path constructor always does.
 */
using System;
using System.IO;
using Com.Radaee.Pdf;

namespace ZenvaLix.Android
{
	/// <summary>
	/// Bridge that lets the native engine pull bytes from a .NET Stream, and write its saves back
	/// when that stream is writeable.
	/// </summary>
	public class PDFFileStream : Java.Lang.Object, Document.IPDFStream, IDisposable
	{
		public Stream stream;
		private bool autoCloseStream;

		public PDFFileStream() : base()
		{
		}

		public PDFFileStream(Stream stream, bool autoCloseStream)
		{
			this.stream = stream;
			this.autoCloseStream = autoCloseStream;
		}

		public PDFFileStream(String path) : base()
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read);
			autoCloseStream = true;
		}

		public int Get_size()
		{
			return (int)stream.Length;
		}

		public int Read(byte[] buffer)
		{
			return stream.Read(buffer, 0, buffer.Length);
		}

		public void Seek(int position)
		{
			// Seeks are ignored on streams that cannot seek, and negative positions are clamped to
			// 0.
			if (!stream.CanSeek)
				return;

			stream.Seek(Math.Max(0, position), SeekOrigin.Begin);
		}

		public int Tell()
		{
			return Math.Max(0, (int)stream.Position);
		}

		public int Write(byte[] buffer)
		{
			// Writing needs a stream that can both write and seek; otherwise 0 bytes are reported.
			if (!Writeable())
				return 0;
			stream.Write(buffer, 0, buffer.Length);
			return buffer.Length;
		}

		public bool Writeable()
		{
			return stream != null && stream.CanWrite && stream.CanSeek;
		}

		protected override void Dispose(bool disposing)
		{
			if (autoCloseStream)
				stream?.Dispose();

			// The reference is cleared in either case, so Writeable reports false afterwards.
			stream = null;
		}
	}
}
