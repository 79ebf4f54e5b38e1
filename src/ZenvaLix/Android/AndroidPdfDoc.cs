/*
 * Loads the Radaee native library once, then keeps one native Document per instance that is opened
 * from a path or a stream, saved, given metadata and passed to new AndroidPdfPage objects. Each
 * open first closes the current document and disposes the previous stream wrapper, so only one
 * source is held at a time. IsOpened is a local flag set by the open and close paths, while
 * Initialized asks the native document itself.
 */
using System;
using System.IO;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.IO;
using CyriLia.Framework;
using Android.Runtime;
using System.Threading.Tasks;

namespace ZenvaLix.Android
{
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(ICorePdfDoc))]
	public class AndroidPdfDoc : ICorePdfDoc
	{
		Com.Radaee.Pdf.Document.IPDFStream streamPdfFile;

		Com.Radaee.Pdf.Document document;

		private bool isOpened;

		private IRDPFileSystem fileSystem;

		public AndroidPdfDoc(IRDPFileSystem fileSystem)
		{
			this.fileSystem = fileSystem;

			// The static flag limits LoadLibrary to one call per process across all instances.
			if (!ZenvaLixConfigure.SoLoaded)
			{
				Java.Lang.JavaSystem.LoadLibrary("rdpdf");
				ZenvaLixConfigure.SoLoaded = true;
			}
			document = new Com.Radaee.Pdf.Document();
			isOpened = false;
		}

		public bool Initialized
		{
			get { return document != null && document.IsOpened; }
		}

		public async Task<bool> OpenDocument(string filePath)
		{
			var stream = await fileSystem.File.OpenRead(filePath);
			// The stream from the file system is passed on with autoCloseStream true, so the
			// wrapper closes it on Dispose or on the next open.
			return OpenDocument(stream);
		}

		public bool OpenDocument(System.IO.Stream newStream)
		{
			return OpenDocument(newStream, true);
		}

		public bool OpenDocument(System.IO.Stream newStream, bool autoCloseStream)
		{
			try
			{
				CloseDocument();
				// Disposing the old wrapper also closes its stream when that stream was opened
				// with autoCloseStream.
				streamPdfFile?.Dispose();
				streamPdfFile = new PDFFileStream(newStream, autoCloseStream);
				// Radaee answers 0 when the stream holds a readable PDF, an error code otherwise.
				if (document.OpenStream(streamPdfFile, null) != 0)
					throw new IOException("The PDF stream could not be opened.");
				var el = document.PageCount;

				isOpened = true;
				return true;
			}
			catch (Exception)
			{
				isOpened = false;
				return false;
			}
		}

		public Task<bool> Save()
		{
			if (document == null || !document.CanSave())
				return Task.FromResult(false);
			else
				return Task.FromResult(document.Save());
		}

		public Task<bool> AddMetadata(string key, string value)
		{
			if (document == null)
				return Task.FromResult(false);
			return Task.FromResult(document.SetMeta(key, value));
		}

		public Task<string> GetMetadata(string key)
		{
			if (document == null)
				return Task.FromResult(default(string));
			return Task.FromResult(document.GetMeta(key));
		}

		public ICorePdfPage GetPage(int pageNumber)
		{
			// Create native page from document
			return new AndroidPdfPage(document, pageNumber);
		}

		public bool IsOpened
		{
			get { return isOpened; }
		}

		public void CloseDocument()
		{
			try
			{
				// Errors from the native Close are swallowed, so isOpened is reset whatever
				// happens.
				document.Close();
			}
			catch (Exception)
			{
			}

			isOpened = false;
		}

		public void Dispose()
		{
			CloseDocument();
			streamPdfFile?.Dispose();
			streamPdfFile = null;
		}
	}
}
