/*
 * Declares completion callbacks and the contract for a container service that checks whether a
 * service's container is downloaded, downloads it, and builds its directory paths.
 */
using CyriLia.Framework.Net;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Manager.Assets;
using CyriLia.Framework.Log;

namespace CyriLia.Framework.Manager.Container
{
    public delegate void LoadCompleted(string error, bool success);
    /// <summary>
    /// With no access modifier, these two delegates are internal to the assembly, unlike the public
    /// LoadCompleted.
    /// </summary>
    delegate void DownloadCompleted(string error, bool success, string localPath);
    delegate void ContainerPrepared(string error, bool success);

    public interface IContainerService
    {
        Task<bool> ContainerDownloaded(ServiceType service);

        /// <summary>
        /// The callback receives an error string and a success flag; forceDownload defaults to
        /// false.
        /// </summary>
        Task DownloadContainer(ServiceType service, LoadCompleted callback, bool forceDownload = false);

        string ContainerDirectory(string sufix, string key, bool fullPath = false);

        string ContainerDirectory(ServiceType serviceType, UrlServiceModel service, bool fullPath = false);
    }
}
