/*
 * Holds the current edition's asset definitions, routes each asset to the PDF or ZIP handler by
 * its type, and downloads asset files on demand. Load(edition) resets the name map and starts a
 * background pass that requests every asset in turn. Load(model, …) checks the handler, downloads
 * if asked, and can also initialize. RequestAsset joins concurrent downloads of the same token
 * onto one TaskCompletionSource. The semaphore guards the name map and the pending-download map,
 * and sessionId lets Unload or a new edition stop an earlier download pass.
 */
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;

namespace CyriLia.Framework.Manager.Assets
{
    [LazySingletonIoC]
    public class AssetsService : IAssetsService
    {
        //Objeto de acceso atómico
        private SemaphoreSlim semaphore;
        //Diccionario de Peticiones
        private readonly Dictionary<string, TaskCompletionSource<bool>> waittingAssets;
        //Diccionario quick access de definición de assets
        private readonly Dictionary<string, IAssetModel> mapAssets;
        private IEditionService editionService;
        private IRDPFileSystem fileSystem;
        private IAssetTypeZip assetZip;
        private IAssetTypePdf assetPdf;
        public IEditionModel Edition { get; private set; }
        public Action LoadComplete { get; set; }
        /// <summary>
        /// Changed by each Load(edition) and set to -1 by Unload; Download compares it with the
        /// value it started with.
        /// </summary>
        private int sessionId = -1;
        /// <summary>
        /// Serializes the re-encryption of downloaded ".s" files across all downloads.
        /// </summary>
        private SemaphoreSlim cryptingContentSemaphore = new SemaphoreSlim(1);
        public AssetsService(IEditionService editionService, IRDPFileSystem fileSystem, IAssetTypeZip assetZip, IAssetTypePdf assetPdf) {
            this.editionService = editionService;
            this.fileSystem = fileSystem;
            this.assetZip = assetZip;
            this.assetPdf = assetPdf;
            this.semaphore = new SemaphoreSlim(1);
            this.mapAssets = new Dictionary<string, IAssetModel>();
            this.waittingAssets = new Dictionary<string, TaskCompletionSource<bool>>();
        }

        /// <summary>
        /// Se encarga de cargar la definición de los assets
        /// </summary>
        public async Task<bool> Load(IEditionModel edition) {
            
            if (edition == null)
                return false;

            // Set before Download starts, so a pass still running from an earlier edition sees a
            // different value and stops after its current asset.
            sessionId = DateTime.Now.GetHashCode();
            await semaphore.WaitAsync();
            Edition = edition;
            mapAssets.Clear();
            semaphore.Release();
            var assets = await Edition.Assets();

            // Not awaited: Load returns true once the definitions are read, while the downloads go
            // on in the background.
            Download(assets);
            return true;
        }

        /// <summary>
        /// Requests each asset with download but without initialization. LoadComplete runs even
        /// when the loop stops early. For example, if a second Load(edition) changes sessionId
        /// during the first asset, the first pass breaks and still invokes LoadComplete.
        /// </summary>
        private async void Download(List<IAssetModel> assets) {

            int currentSession = sessionId;
            foreach (var asset in assets) {

                await Load(asset, true);
                
                if (sessionId != currentSession)
                    break;
            }

            LoadComplete?.Invoke();
            return;
        }

        public async Task<bool> Initialized(IAssetModel model) {
  
            if (model == null || Edition == null)
                return false;

            var asset = await AssetByName(model.Name);
            if (asset == null)
                return false;

            var service = ServiceType(asset);
            if(service == null)
                return false;

            return await service.Initialized(model);
        }

        /// <summary>
        /// Returns true only when the handler already reports the asset initialized. Otherwise it
        /// downloads when asked and returns false, unless initialize is set, in which case it
        /// returns the handler's Initialize result. Initialized receives the mapped definition,
        /// while Initialize receives the caller's model.
        /// </summary>
        public async Task<bool> Load(IAssetModel model, bool download, bool initialize = false) {

            if (model == null|| Edition == null)
                return false;

            var asset = await AssetByName(model.Name);
            if (asset == null)
                return false;

            var service = ServiceType(asset);
            if (service == null)
                return false;

            bool status = await service.Initialized(asset);
            if (status)
                return true;

            if(download)
                await RequestAsset(model);

            if(!initialize)
                return false;

            return await service.Initialize(model);
        }

        public async Task<IAssetModel> AssetByName(string assetName) {
            if (Edition == null)
                return null;

            await semaphore.WaitAsync().ConfigureAwait(false);
            // The map is filled lazily from the edition whenever it is empty, as it is after
            // Load(edition) or Unload; for duplicate names the first definition is kept.
            if (mapAssets.Count == 0) {
                await Task.Run(async () =>
                {
                    var assets = await Edition.Assets().ConfigureAwait(false);
                    foreach (var asset in assets) {

                        if (!mapAssets.ContainsKey(asset.Name))
                            mapAssets.Add(asset.Name, asset);
                    }
                }).ConfigureAwait(false);
            }

            IAssetModel value = null;
            mapAssets.TryGetValue(assetName, out value);
            semaphore.Release();
            return value;
        }

        public async Task<T> ProcessAsset<T>(IAssetArguments arguments)
        {
            var asset = await AssetByName(arguments.Name);
            // A null asset yields a null service and so default(T).
            var service = ServiceType(asset);
            if (service == null)
                return default(T);

            return await service.Process<T>(asset, arguments).ConfigureAwait(false);
        }

        /// <summary>
        /// Types other than Pdf and ZipFile have no handler and give null.
        /// </summary>
        private IAssetTypeBase ServiceType(IAssetModel model)
        {
            if (model == null)
                return null;

            IAssetTypeBase service = null;
            switch (model.Type)
            {
                case AssetType.Pdf:
                    service = assetPdf;
                    break;

                case AssetType.ZipFile:
                    service = assetZip;
                    break;
            }
            return service;
        }

        /// <summary>
        /// Descarga de esta forma la propia plataforma complementará los headers con los datos necesarios
        /// para devolvernos el asset diferenciado para cada usuario
        /// </summary>
        private async Task<bool> RequestAsset(IAssetModel model)
        {
            await semaphore.WaitAsync();
            // A second request for a token that is already downloading waits on the same result
            // instead of starting another download.
            if (waittingAssets.ContainsKey(model.Token()))
            {
                var tcs = waittingAssets[model.Token()];
                semaphore.Release();
                return await tcs.Task;
            }

            //Si archivo/directorio existe no es necesario descargar 
            var localPath = editionService.AssetLocalPath(model);
            // An existing file counts as downloaded, without any check of its content.
            if (await fileSystem.File.Exists(localPath))
            {
                semaphore.Release();
                return true;
            }

            var taskCompletation = new TaskCompletionSource<bool>();
            waittingAssets.Add(model.Token(), taskCompletation);
            // Released before the download starts so other callers are not blocked while it runs;
            // the entry added above is what makes them wait for it.
            semaphore.Release();

            var args = MvvmCross.Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Url = model.Uri;
            args.Method = DownloadMethod.GET;
            args.Type = DownloadType.InDisk;
            args.DownloadId = model.Token();
            args.SaveFileName = localPath;
            args.Callback = async (info) =>
            {
                // A null info or an unsuccessful response gives false; for a ".s" file, a failed
                // re-encryption with the edition's EstructureId also gives false.
                var result = info?.ResponseSuccess ?? false;
                if (result)
                {
                    if(localPath?.EndsWith(".s",StringComparison.InvariantCulture) ?? false)
                    {
                        await cryptingContentSemaphore.WaitAsync();
                        try
                        {
                            var crypto = MvvmCross.Mvx.IoCProvider.Resolve<ICryptoService>();
                            var edition = await model.Edition();
                            await crypto.ReencryptSunflowerContent(localPath, edition.EstructureId);
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                        finally
                        {
                            cryptingContentSemaphore.Release();
                        }
                    }
                }

                taskCompletation.SetResult(result);
                return;
            };
            MvvmCross.Mvx.IoCProvider.Resolve<IDownloadManager>().Request(args);
            var status = await taskCompletation.Task;
            // The token is removed once the download finishes, so a later request after a failure
            // starts a new download.
            await semaphore.WaitAsync();
            if (waittingAssets.ContainsKey(model.Token()))
                waittingAssets.Remove(model.Token());

            semaphore.Release();
            return status;
        }

        public async Task<bool> Unload() {
            // Set before waiting on the semaphore so a running Download pass stops after its
            // current asset. Because LoadComplete is cleared below, that pass then invokes nothing
            // unless the callback is set again.
            sessionId = -1;
            await semaphore.WaitAsync();
            await assetPdf.Unload();
            await assetZip.Unload();

            waittingAssets.Clear();
            mapAssets.Clear();
            LoadComplete = null;

            semaphore.Release();

            return true;
        }
    }
}
