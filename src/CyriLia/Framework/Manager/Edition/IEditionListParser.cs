/*
 * Declares edition list parsing: one edition from content, editions asynchronously from XML, and
 * categories synchronously from XML text or from an XElement.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Edition
{
    public interface IEditionListParser
    {
        Task<IEditionModel> ExtractEdition(string content);

        Task<List<IEditionModel>> ExtractEditionsAsync(string xml);

        List<ICategoryModel> ExtractCategories(string xml);

        List<ICategoryModel> ExtractCategories(XElement node);
    }
}
