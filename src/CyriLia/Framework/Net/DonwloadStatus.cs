using System.Linq;

namespace CyriLia.Framework.Net
{
    /// <summary>
    /// Donwload status return from shouldAcceptDownloadTaskEvent event function.
    /// </summary>
    public enum DonwloadStatus
    {
        /// <summary>
        /// The accept download.
        /// </summary>
        AcceptDownload,  
        /// <summary>
        /// The not accept download.
        /// </summary>
        NotAcceptDownload, 
    }
}
