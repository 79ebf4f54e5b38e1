/*
 * Wraps one file of an edition's reading order with its position in that order, so callers can
 * read its HTML as a new in-memory stream named by the file's key.
 */
using CyriLia.Framework.Model;
using System.IO;
using System.Threading.Tasks;
using VersOne.Epub;

namespace CyriLia.Framework.Manager.Epub
{
    public class EpubContentWrapper : IEpubContent
    {
        /// <summary>
        /// Uri dereferences this directly, so a null file makes Uri throw while HtmlContent returns
        /// null.
        /// </summary>
        EpubLocalTextContentFileRef file;

        /// <summary>
        /// Public
        /// </summary>

        public string Uri
        {
            get => file.Key;
        }

        public Task<Stream> HtmlContent => InternalContent();

        public IEditionModel Edition { get; private set; }

        /// <summary>
        /// Position in reading order, starting at 0; the service stores it as the page index of
        /// reading history.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public EpubContentWrapper(EpubLocalTextContentFileRef file, IEditionModel model, int index)
        {
            this.file = file;
            Edition = model;
            Index = index;
        }

        private async Task<Stream> InternalContent()
        {
            var readAsBytesTask = file?.ReadContentAsBytesAsync();
            if (readAsBytesTask == null)
            {
                return null;
            }

            var result = await readAsBytesTask;
            var stream = new MemoryStream(result);
            return stream;
        }
    }
}
