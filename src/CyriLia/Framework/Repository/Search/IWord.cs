/*
 * Five settable integers, one being PageSetId, the same key ISearchResult carries.
 */
namespace CyriLia.Framework.Repository.Search
{
    public interface IWord
    {
        int X { get; set; }
        int Y { get; set; }
        int W { get; set; }
        int H { get; set; }
        int PageSetId { get; set; }
    }
}
