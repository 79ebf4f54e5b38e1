/*
 * Manages URL entries per ServiceType: reads one as an IUrlServiceModel, converts it to
 * IDownloadArgs, inserts or updates it, and resolves dynamic URLs and dynamic values by key, all
 * asynchronously.
 */
namespace CyriLia.Framework.Net
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriLia.Framework.Model;

    public interface IUrlService
    {
        Task<IUrlServiceModel> ServiceInfo (ServiceType service);
        Task<IDownloadArgs> Convert (IUrlServiceModel service);
        /// <summary>
        /// Both parameter dictionaries are optional and are null when omitted; the matching Update
        /// overload takes the same shape.
        /// </summary>
        Task Insert (ServiceType service, string url, DownloadMethod method, Dictionary<string, string> staticParameters = null, Dictionary<string, string> dynamicParameters = null);
        Task Update (ServiceType service, string url, DownloadMethod method, Dictionary<string, string> staticParameters = null, Dictionary<string, string> dynamicParameters = null);
        Task Update (IUrlServiceModel service);
        Task<string> ProcessDynamicUrl (string url);
        Task<string> DynamicValue (string key);
    }
}
