/*
 * One search hit: its matched IWord entries, the full text and the PageSetId.
 */
namespace CyriLia.Framework.Repository.Search
{
    using System.Collections.Generic;

    public interface ISearchResult
    {
        List<IWord> Words {get;set;}
        string FullContents { get; set;}
        int PageSetId {get;set;}
    }
}
