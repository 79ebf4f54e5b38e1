/*
 * Search hit carrying page text, the matched words and the page. SelectedResult is static, so
 * every caller shares the one value.
 */
using CyriLia.Framework.Repository.Search;
using System.Collections.Generic;

namespace CyriLia.Framework.Model.Search
{
    public class SearchResult : ISearchResult
    {
        public static SearchResult SelectedResult { get; set; }

        public int Id { get; set; }
        
        public string FullContents { get; set; }

        public int PageSetId { get; set; }
        
        public List<IWord> Words { get; set; }

        public PageModel PageModel { get; set; }
    }
}
