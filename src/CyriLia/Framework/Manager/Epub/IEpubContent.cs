/*
 * Read-only content entry with Uri, Index and owning edition, and HTML delivered as a Task that
 * yields a Stream.
 */
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.IO;

namespace CyriLia.Framework.Manager.Epub
{
	public interface IEpubContent
	{
        string Uri { get; }

        int Index { get; }

        IEditionModel Edition { get; }

        Task<Stream> HtmlContent { get; }
	}
}
