/*
 * Contract for resolving a JSON string into lists of config models and URL service models,
 * reporting success as a task result.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Config
{
    public interface IConfigParser
    {
        List<IConfigModel> ConfigModels { get; }

        List<IUrlServiceModel> ServiceModels { get; }
    
        Task<bool> Resolve(string json);
    }
}
