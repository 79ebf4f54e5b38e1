/*
 * Stores and prepares watermark records for each edition and credential level, the level being the
 * auth service's active level or else the everyone level. AddWatermark inserts or merges a record
 * and stamps it with a passphrase from ComputePassphrase. Prepare checks that stamp and ensures
 * the portrait and landscape images exist locally. Images are downloaded and written through the
 * crypto service into files named by a SHA1 hash of their URL. ValidStream confirms a stored file
 * can be read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Model;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.IO;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Security;

namespace CyriLia.Framework.Manager.Watermark
{
    [LazySingletonIoC(SpecificType = typeof(IWatermarkService))]
    public class WatermarkService : IWatermarkService
    {
        private readonly IRepository repository;
        private readonly IAuthService authService;
        private readonly IRDPFileSystem fileSystem;
        private readonly IDeviceInfo deviceInfo;
        private readonly ICryptoService cryptoService;

        public WatermarkService(IRepository repository, IAuthService authService, IRDPFileSystem fileSystem, IDeviceInfo deviceInfo, ICryptoService cryptoService)
        {
            this.repository = repository;
            this.authService = authService;
            this.fileSystem = fileSystem;
            this.deviceInfo = deviceInfo;
            this.cryptoService = cryptoService;
        }

        /// <summary>
        /// Returns records for the edition across all credential levels, unlike the other lookups,
        /// which filter by the active level.
        /// </summary>
        public async Task<List<IWatermarkModel>> Watermarks(IEditionModel model)
        {
            return new List<IWatermarkModel>(await repository.Execute<WatermarkModel>(m => m.EditionFK == model.Id).ConfigureAwait(false));
        }

        public async Task AddWatermark(IEditionModel editionModel, List<IWatermarkModel> models)
        {
            // With one active level every model targets the same record, so the first one may be
            // inserted and each later one merges into it.
            if (models == null || !(models.Count > 0)) return;
            foreach (var model in models) await AddWatermark(editionModel, model).ConfigureAwait(false);
        }

        public async Task AddWatermark(IEditionModel editionModel, IWatermarkModel model)
        {
            if (editionModel == null || model == null) return;

            var level = await ActiveLevel().ConfigureAwait(false);
            var watermark = await repository.QueryFirst<WatermarkModel>(m => m.EditionFK == editionModel.Id && m.CredentialLevelFK == level.Id).ConfigureAwait(false);

            // No record yet for this edition and level: the passed model itself becomes the stored
            // row, taking the edition and level as its keys.
            if (watermark == null)
            {
                model.EditionFK = editionModel.Id;
                model.CredentialLevelFK = level.Id;
                // The passphrase is computed once the keys are assigned and the insert has given
                // the row its Id, which is part of it.
                await model.Insert().ConfigureAwait(false);
                if (model is WatermarkModel inserted) { inserted.Passphrase = inserted.ComputePassphrase(); await inserted.Update().ConfigureAwait(false); }
            }
            else
            {
                // Fields the incoming model leaves null keep their stored values; the passphrase
                // is recomputed before saving.
                watermark.ContentUrlWithWatermark = model.ContentUrlWithWatermark ?? watermark.ContentUrlWithWatermark;
                watermark.WatermarkPortrait = model.WatermarkPortrait ?? watermark.WatermarkPortrait;
                watermark.WatermarkLandscape = model.WatermarkLandscape ?? watermark.WatermarkLandscape;
                if (watermark is WatermarkModel updated) updated.Passphrase = updated.ComputePassphrase();
                await watermark.Update().ConfigureAwait(false);
            }   
        }

        /// <summary>
        /// Deletes only the active level's record; records for other levels of the same edition
        /// remain.
        /// </summary>
        public async Task RemoveWatermark(IEditionModel model)
        {
            var level = await ActiveLevel().ConfigureAwait(false);
            var watermark = await repository.QueryFirst<WatermarkModel>(m => m.EditionFK == model.Id && m.CredentialLevelFK == level.Id).ConfigureAwait(false);
            if (watermark == null) return;
            await watermark.Delete().ConfigureAwait(false);
        }

        public async Task<IWatermarkModel> ActiveWatermark(IEditionModel model)
        {
            var level = await ActiveLevel().ConfigureAwait(false);
            return await repository.QueryFirst<WatermarkModel>(m => m.EditionFK == model.Id && m.CredentialLevelFK == level.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// Both orientations must have a URL; a record with only one counts as having no watermark.
        /// </summary>
        public async Task<bool> HasWatermark(IEditionModel model)
        {
            var watermark = await ActiveWatermark(model).ConfigureAwait(false);
            return watermark != null && !string.IsNullOrEmpty(watermark.WatermarkLandscape) && !string.IsNullOrEmpty(watermark.WatermarkPortrait);
        }

        /// <summary>
        /// EPUB editions always pass. Otherwise false means no record, a passphrase differing from
        /// ComputePassphrase, or an image file that cannot be read. A record with neither image URL
        /// needs nothing further.
        /// </summary>
        public async Task<bool> Prepare(IEditionModel model)
        {
            if (model.ContentType == Utilities.Enum.ContentType.Epub) return true;

            var watermark = await ActiveWatermark(model);
            if (watermark == null) return false;

            if (watermark is WatermarkModel legacy && legacy.Passphrase != legacy.ComputePassphrase()) return false;
            if (string.IsNullOrEmpty(watermark.WatermarkPortrait) && string.IsNullOrEmpty(watermark.WatermarkLandscape)) return true;

            var path = await ImageLocalPath(watermark, InterfaceOrientation.Portrait);
            // The download result is ignored; ValidStream decides whether the file is usable, and
            // a bad portrait returns before the landscape image is fetched.
            if (!await fileSystem.File.Exists(path)) await DownloadWatermarkImage(watermark.WatermarkPortrait, path);

            if (!await ValidStream(path)) return false;
            path = await ImageLocalPath(watermark, InterfaceOrientation.Landscape);
            if (!await fileSystem.File.Exists(path)) await DownloadWatermarkImage(watermark.WatermarkLandscape, path);

            return await ValidStream(path).ConfigureAwait(false);
        }

        /// <summary>
        /// Any exception, including one from opening a missing file, gives false; a stream that is
        /// not a SecureStream counts as valid once it opens.
        /// </summary>
        public async Task<bool> ValidStream(string path)
        {
            var result = false;

            try
            {
                using (var stream = await fileSystem.File.OpenRead(path))
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        if (stream is SecureStream secure)
                        {
                            secure.CaptureException = false;
                            await secure.CopyToAsync(ms).ConfigureAwait(false);
                        }
                    }
                }
                result = true;
            }
            catch (Exception) { }

            return result;
        }

        public async Task<string> ImageLocalPath(IEditionModel model, InterfaceOrientation orientation)
        {
            var watermark = await ActiveWatermark(model).ConfigureAwait(false);
            return await ImageLocalPath(watermark, orientation).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the portrait or landscape URL, hashes it with SHA1 and appends .s, giving
        /// SystemDir/watermark/&lt;hash&gt;.s, or null when the model or URL is missing. The same
        /// URL maps to the same file, which lets Prepare reuse earlier downloads.
        /// </summary>
        public Task<string> ImageLocalPath(IWatermarkModel model, InterfaceOrientation orientation)
        {
            var name = model?.WatermarkPortrait;
            if (orientation == InterfaceOrientation.Landscape) name = model?.WatermarkLandscape;
            if (string.IsNullOrEmpty(name)) return Task.FromResult<string>(null);

            name = SHA1.Hash(name) + ".s";
            var result = fileSystem.Path.Combine(deviceInfo.SystemDir, "watermark", name);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Falls back to the everyone level when no level is active, so lookups still reach records
        /// stored for that level.
        /// </summary>
        private async Task<ICredentialLevelModel> ActiveLevel()
        {
            var result = await authService.ActiveLevel().ConfigureAwait(false)
                         ?? await authService.EveryoneLevel().ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Downloads to &lt;localPath&gt;.temp, writes that file to localPath through
        /// CryptoService.Write and deletes the temp file. Returns false on a failed response or
        /// when the crypto service is not a CryptoService.
        /// </summary>
        private async Task<bool> DownloadWatermarkImage(string url, string localPath)
        {
            var dowloader = MvvmCross.Mvx.IoCProvider.Resolve<Net.IDownloadManager>();
            var downloadArgs = MvvmCross.Mvx.IoCProvider.Resolve<Net.IDownloadArgs>();
            var tempPath = localPath + ".temp";
            downloadArgs.Url = url;
            downloadArgs.Type = Net.DownloadType.InDisk;
            downloadArgs.Method = Net.DownloadMethod.GET;
            downloadArgs.SaveFileName = tempPath;
            var result = await dowloader.Execute (downloadArgs);
            
            if (!result.ResponseSuccess) return false;
            if (!(cryptoService is CryptoService crypto)) return false;

            using (var stream = await fileSystem.File.OpenRead(tempPath))
            {
                await crypto.Write(stream, localPath).ConfigureAwait(false);
            }

            await fileSystem.File.Delete(tempPath).ConfigureAwait(false);
            return true;
        }
    }
}
