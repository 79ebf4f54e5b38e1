/*
 * Extracts a zip, given either by file path or as a stream, into outFolder; editionId is 0 when
 * omitted.
 */
namespace CyriLia.Framework.Utilities
{
    using System.IO;
    using System.Threading.Tasks;

    public interface IZipHelper
    {
        Task ExtractZip(string filepath, string outFolder, int editionId = 0);

        Task ExtractZip(Stream stream, string outFolder, int editionId = 0);
    }
}
