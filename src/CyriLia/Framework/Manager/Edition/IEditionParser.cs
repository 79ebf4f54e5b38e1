/*
 * Declares a single asynchronous parse from an XML string to an edition.
 */
using CyriLia.Framework.Model;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Edition
{
    public interface IEditionParser
    {
        Task<IEditionModel> Parse(string xml);
    }
}
