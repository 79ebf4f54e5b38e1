/*
 * Wraps one navigation entry of an opened EPUB book as a chapter, together with its edition, its
 * position in the flattened chapter list and its nesting depth. Title, target file and anchor are
 * read from the entry on each access. Content comes from the entry's HTML file and is returned as
 * a new in-memory stream, or null when the entry has no content file.
 */
using CyriLia.Framework.Model;
using System.IO;
using System.Threading.Tasks;
using VersOne.Epub;

namespace CyriLia.Framework.Manager.Epub
{
    public class EpubChapterWrapper : IEpubChapter
    {
        /// <summary>
        /// Public
        /// </summary>
        public EpubNavigationItemRef NavigationItem { get; private set; }

        public IEditionModel Edition { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// Nesting depth as assigned by the service; top-level entries get 1.
        /// </summary>
        public int Level { get; private set; }

        public string Title
        {
            get => NavigationItem?.Title;
        }

        public string Uri
        {
            // Link items take the key of their content file; other items take the file named in
            // their link, or null when they have none (table-of-contents headers).
            get => NavigationItem?.Type == EpubNavigationItemType.LINK ? NavigationItem?.HtmlContentFileRef?.Key : NavigationItem?.Link?.ContentFileUrl;
        }

        public int EditionFk => Edition?.Id ?? 0;

        public string Anchor => NavigationItem?.Link?.Anchor;

        /// <summary>
        /// True only for link entries; headers without their own content file report false.
        /// </summary>
        public bool Master => NavigationItem?.Type == EpubNavigationItemType.LINK;

        /// <summary>
        /// Each access starts a fresh read of the file, so every caller gets its own stream to
        /// dispose.
        /// </summary>
        public Task<Stream> HtmlContent => InternalContent();

        /// <summary>
        /// Constructor
        /// </summary>
        public EpubChapterWrapper(EpubNavigationItemRef navigationItem, IEditionModel model, int index, int level)
        {
            NavigationItem = navigationItem;
            Edition = model;
            Index = index;
            Level = level;
        }

        private async Task<Stream> InternalContent()
        {
            // The null-conditional chain gives a null task when the entry or its file reference is
            // missing.
            var readAsBytesTask = NavigationItem?.HtmlContentFileRef?.ReadContentAsBytesAsync();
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
