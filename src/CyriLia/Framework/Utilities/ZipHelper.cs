using System.IO;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using CyriLia.Framework.Security;

namespace CyriLia.Framework.Utilities
{
    /// <summary>
    /// Unzips a file or stream into a folder. For an edition's packs (editionId above 0), each secure
    /// file is re-encrypted from the edition's key to this device's key as it is written.
    /// </summary>
    public class ZipHelper : IZipHelper
    {
        private readonly ICryptoServiceBase cryptoService;

        public ZipHelper(ICryptoServiceBase cryptoService)
        {
            this.cryptoService = cryptoService;
        }

        public async Task ExtractZip(string filepath, string outFolder, int editionId = 0)
        {
            using (var stream = File.OpenRead(filepath))
                await ExtractZip(stream, outFolder, editionId).ConfigureAwait(false);
        }

        public async Task ExtractZip(Stream stream, string outFolder, int editionId = 0)
        {
            var root = Path.GetFullPath(outFolder);
            Directory.CreateDirectory(root);
            using (var zip = new ZipFile(stream) { IsStreamOwner = false })
            {
                foreach (ZipEntry entry in zip)
                {
                    var target = Path.GetFullPath(Path.Combine(root, entry.Name));
                    // Entries that would land outside the folder are skipped.
                    if (!target.StartsWith(root + Path.DirectorySeparatorChar))
                        continue;
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var input = zip.GetInputStream(entry))
                    using (var output = File.Create(target))
                    {
                        if (editionId > 0 && target.EndsWith(".s"))
                            await cryptoService.ReencryptSunflowerContent(input, output, editionId, target).ConfigureAwait(false);
                        else
                            await input.CopyToAsync(output).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
