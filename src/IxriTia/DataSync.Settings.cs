using System.Threading.Tasks;

namespace IxriTia
{
    public partial class DataSync
    {
        /// <summary>
        /// The ConfigType.IXVELIOLibraryDomain setting (scheme, host and port, for example
        /// http://127.0.0.1:5080). When it is set, the API set-ups send to it instead of their
        /// shipped hosts; unset, they keep those hosts.
        /// </summary>
        public static string ApiDomain { get; private set; }

        /// <summary>
        /// The rich-note version the drawing module runs: 1 is the legacy library pins with SVG
        /// content, any other value the web API.
        /// </summary>
        Task<int> RichAnnotationVersion()
        {
            return Task.FromResult((int)NorvaNex.RichAnnotationService.ActiveVersion);
        }
    }
}
