/*
 * Model holding one search hit: the matched page, a content excerpt, the query and an id.
 * IsStoraged has no setter or initializer, so it is always false.
 */
using CyriLia.Framework;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace IXVELIOMenuStandard.Model
{
    [IxvelioIgnoreModelAttribute]
    public class SearchResultWrapper : IModelBase
    {
        public IPageModel PageModel { get; set; }
        public string ContentSubstring { get; set; }
        public string Query { get; set; }
        public int Id { get; set; }
        public bool IsStoraged { get; }
    }
}
