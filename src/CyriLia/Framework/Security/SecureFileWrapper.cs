/*
 * Extends IxvelioFile so OpenRead decrypts on the fly: paths ICryptoService treats as secure go
 * through its Open(string), others go through the base reader, and missing files yield null.
 */
using CyriLia.Framework.IO;
using System.IO;
using System.Threading.Tasks;

namespace CyriLia.Framework.Security
{
    public class SecureFileWrapper : IxvelioFile
    {
        private readonly ICryptoService cryptoService;

        public SecureFileWrapper()
        {
            // The service is resolved from the MvvmCross IoC container at construction, so it must
            // be registered before the first wrapper is created.
            this.cryptoService = MvvmCross.Mvx.IoCProvider.Resolve<ICryptoService>();
        }

        public override async Task<Stream> OpenRead(string path)
        {
            if (!(await this.Exists(path)))
                return default;

            Stream stream;
            if (!(await this.cryptoService.IsSecureFile(path)))
                stream = await base.OpenRead(path).ConfigureAwait(false);
            else
            {
                stream = await cryptoService.Open(path).ConfigureAwait(false);
                stream.Seek(0, SeekOrigin.Begin);
            }

            return stream;
        }
    }
}
