/*
 * IWrapperModel fills a wrapper from a model and returns a model, both asynchronously.
 * IWrapperModelJson adds filling from JSON, and T must implement IModelBase.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.BridgeServices.Wrappers
{
    public interface IWrapperModelJson<T> : IWrapperModel<T> where T: IModelBase
    {
        Task Populate(string json);
    }

    public interface IWrapperModel<T> where T: IModelBase
    {
        Task Populate(T model);

        Task<T> Result();
    }
}
