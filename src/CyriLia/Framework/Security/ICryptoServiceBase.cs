/*
 * Opens or re-encrypts Sunflower content per edition id, either from stream to stream or on a file
 * at a path.
 */
namespace CyriLia.Framework.Security
{
    using System.IO;
    using System.Threading.Tasks;

    public interface ICryptoServiceBase
    {
        Task OpenSunflowerContent(Stream zipStream, Stream target, int editionId);

        Task ReencryptSunflowerContent(Stream zipStream, Stream targetStream, int editionId, string filename);

        Task ReencryptSunflowerContent(string path, int editionId);
    }
}
