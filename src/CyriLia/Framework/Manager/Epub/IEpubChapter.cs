/*
 * Read-only chapter record with Title, Uri, Anchor, Index, Level, a Master flag, the owning
 * edition and its EditionFk, and HTML exposed as a Task that produces a Stream.
 */
using System;
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.IO;

namespace CyriLia.Framework.Manager.Epub
{
	public interface IEpubChapter
	{
		string Title { get;  }

		string Uri { get; }

		int Index { get; }

		int Level { get; }

		int EditionFk { get; }

		bool Master { get; }

		string Anchor { get; }

		IEditionModel Edition { get; }

		Task<Stream> HtmlContent { get; }
	}
}
