using IXVELIOMenuStandard.Service;
using CyriLia.Framework;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVELIOMenuStandard.Model
{
    [IxvelioIgnoreModelAttribute]
    public class SummarySectionWrapper : IModelBase
    {
        public string SectionTitle { get; set; }
        public int PageSetId { get; set; }
        public IPageModel FirstPage { get; set; }
        public int Id { get; set; }
        public bool IsStoraged { get; }
        public bool IsMaster { get; set; }
        public int Level { get; private set; }

        /// <summary>
        /// Builds the table of contents for an edition: one entry per section for Ixvelio content, one
        /// per chapter for Epub content, and an empty list for any other content type.
        /// </summary>
        public static async Task<List<SummarySectionWrapper>> GetSections(IEditionModel edition)
        {
            var sectionList = new List<SummarySectionWrapper>();

            if (edition.ContentType == ContentType.Ixvelio)
            {
                var pageList = await edition.Pages();
                // Sections are grouped by landscape orientation (portrait for an edition only in
                // portrait), so the entries stay the same whatever the current device orientation.
                var sections = await edition.Sections(edition.Orientation == PublicationOrientation.Portrait ? PublicationOrientation.Portrait : PublicationOrientation.Landscape, pageList);
                // Takes the first page of each section; an empty section would give null here and
                // fail when its Bookmark is read below.
                var firstPageArray = sections.Select(arg => arg.FirstOrDefault()).ToList();

                foreach (var p in firstPageArray)
                {
                    var section = new SummarySectionWrapper()
                    {
                        SectionTitle = p.Bookmark,
                        PageSetId = p.PageSetId,
                        FirstPage = p,
                        IsMaster = true
                    };
                    sectionList.Add(section);
                }
            }
            else if (edition.ContentType == ContentType.Epub)
            {
                var epubService = MenuService.InstanceService.Resolve<IEpubService>();

                var chapters = await epubService.Chapters(edition);

                foreach (var chapter in chapters)
                {
                    var section = new SummarySectionWrapper()
                    {
                        SectionTitle = chapter.Title,
                        PageSetId = chapter.Index,
                        IsMaster = chapter.Master,
                        Level = chapter.Level
                    };
                    sectionList.Add(section);
                }
            }

            return sectionList;
        }
    }
}
