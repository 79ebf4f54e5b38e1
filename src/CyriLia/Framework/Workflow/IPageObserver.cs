/*
 * Page lists come back through three settable actions: summary, edition and search. The methods
 * start section and page loads, searches, navigation by label, selection and edition deletion.
 */
namespace CyriLia.Framework.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriLia.Framework.Model;

    public interface IPageObserver : IDisposable
    {
        Action<List<IPageModel>> SummaryPages { get; set; }

        Action<List<IPageModel>> EditionPages { get; set; }

        Action<List<IPageModel>> SearchPages { get; set; }

        void Sections();

        Task Pages();

        void OpenSearches();

        Task Search(String wordSearch);

        /// <summary>
        /// Takes a page label, not an id, and yields a Boolean once awaited.
        /// </summary>
        Task<Boolean> GoToPage(string pageLabel);

        void CleanSearches();

        void StartSelection();

        void DeleteEdition();

    }
}
