/*
 * A view controller prepared asynchronously from an IOfferModel through Setup.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Reader
{
    public interface ILearningViewer : ICoreViewController
    {
        Task Setup(IOfferModel model);
    }
}
