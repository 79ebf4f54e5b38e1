/*
 * Keeps loaded PDF services keyed by asset name and answers requests against them. Setup checks
 * for a registered service, then for the asset's local file, loads that file into a freshly
 * resolved ICorePdfService and registers it after unloading all others, so a successful setup
 * leaves that PDF as the only one held. Process either returns the service itself or calls one of
 * its methods by reflection, and it caches string results in storage so they can still be served
 * when no service is loaded. The semaphore field guards the dictionary, and semaphoreReady
 * serializes whole setups.
 */
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Storage;

namespace CyriLia.Framework.Manager.Assets {

    [LazySingletonIoC(SpecificType = typeof(IAssetTypePdf))]
    public class AssetTypePdf : IAssetTypePdf {

        private Dictionary<string, ICorePdfService> pdfServices;
        private SemaphoreSlim semaphore;
        IEditionService editionService;
        IRDPFileSystem fileSystem;
        IStorageServices storageService;
        /// <summary>
        /// Held for the whole of Setup, which calls Unload, Register and RegisteredService, and
        /// each of those takes semaphore; the two must stay separate because SemaphoreSlim is not
        /// reentrant.
        /// </summary>
        SemaphoreSlim semaphoreReady = new SemaphoreSlim(1);

        public AssetTypePdf(IEditionService editionService, IRDPFileSystem fileSystem, IStorageServices storageServices) {
            this.semaphore = new SemaphoreSlim(1);
            this.pdfServices = new Dictionary<string, ICorePdfService>();
            this.editionService = editionService;
            this.fileSystem = fileSystem;
            this.storageService = storageServices;
        }

        public async Task Unload() {
            await semaphore.WaitAsync();
            foreach (var item in pdfServices.Values)
                item?.Dispose();

            pdfServices.Clear();
            semaphore.Release();
        }

        public async Task<bool> Initialized(IAssetModel model) {
            if (model == null)
                return false;

            bool status = false;

            await semaphore.WaitAsync();
            if (pdfServices.ContainsKey(model.Name))
                status = true;

            semaphore.Release();

            return status;
        }

        public Task<bool> Initialize(IAssetModel model) {
            return Setup(model, prepareToUse: true);
        }
                
        /// <summary>
        /// Returns true at once when a service is already registered under the name, without
        /// checking the file; otherwise it needs the local file and a successful load.
        /// </summary>
        private async Task<bool> Setup(IAssetModel model, bool prepareToUse) {
            await semaphoreReady.WaitAsync();
            try {
                bool exist = (await RegisteredService(model)) != null;
                if (exist)
                    return true;

                var path = editionService.AssetLocalPath(model);
                exist = await fileSystem.File.Exists(path);

                // With prepareToUse false, the result only says whether the file exists locally.
                if (!prepareToUse)
                    return exist;

                if (!exist)
                    return false;

                var pdfService = await Initialize(path);
                if (pdfService == null) {

                    // A file that fails to load is deleted, so AssetsService.RequestAsset, which
                    // skips the download when the file exists, fetches it again on a later
                    // request.
                    if (await fileSystem.File.Exists(path).ConfigureAwait(false))
                        await fileSystem.File.Delete(path).ConfigureAwait(false);

                    return false;
                }

                // When a service has appeared under the name in the meantime, the newly loaded one
                // is not registered.
                exist = (await RegisteredService(model)) != null;
                if (!exist) {
                    await Unload();
                    await Register(model, pdfService);
                }
            }
            finally {
                semaphoreReady.Release();
            }

            return true;
        }

        /// <summary>
        /// Without an Action, the registered service itself is returned if it is a T. With one, a
        /// public method is found by that name and the arguments' runtime types; for example,
        /// Action X with arguments [2, "a"] matches X(Int32, String).
        /// </summary>
        public async Task<T> Process<T>(IAssetModel model, IAssetArguments arguments) {

            var pdfService = await RegisteredService(model);
            if (string.IsNullOrEmpty(arguments.Action)) {
                if (pdfService is T)
                    return (T)(object)pdfService;
                
                return default(T);
            }
                       
            if (pdfService == null) {
                
                // When no PDF is loaded and T can hold a string, the cached string stored for the
                // same arguments.ToString() is returned instead.
                if (typeof(T).IsAssignableFrom(typeof(string))) {
                    var raw = await CacheResponse(arguments);
                    return (T)(object)raw;
                }
                else {
                    return default(T);
                }
            }
            
            
            List<Type> types = new List<Type>();
            arguments.Arguments.ForEach(o => types.Add(o.GetType()));
            var method = pdfService.GetType().GetMethod(arguments.Action, types.ToArray());
            T result = default(T);
            if (method != null) {
                // A returned Task<T> is awaited and a plain T is used as it is; any other return
                // value, or no matching method, leaves default(T).
                var invoke = method.Invoke(pdfService, arguments.Arguments.ToArray());
                var task = invoke as Task<T>;
                
                if (task != null)
                    result = await task.ConfigureAwait(false);
                else if (invoke is T)
                    result = (T)invoke;
            }

            // Only string results are cached, keyed by arguments.ToString(), so arguments with the
            // same ToString share one cache entry.
            if (result is string)
                AddCacheResponse(arguments, result as string);

            return result;
        }

        private async Task<string> CacheResponse(IAssetArguments arguments) {
            var sid = "assettype|raw:" + arguments.ToString();
            var response = await storageService.GetValue(sid).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Process does not await this method, so the result returns before the write finishes;
        /// storage errors are ignored.
        /// </summary>
        private async void AddCacheResponse(IAssetArguments arguments, string content) {
            var sid = "assettype|raw:" + arguments.ToString();
            var values = new Dictionary<string, string>() {
                { sid, content }
            };
            try {
                await storageService.InsertValue(values, true).ConfigureAwait(false);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Resolves a new service instance on each call; when Load fails, that instance is disposed
        /// and null is returned.
        /// </summary>
        private async Task<ICorePdfService> Initialize(string path) {
            var pdfService = MvvmCross.Mvx.IoCProvider.Resolve<ICorePdfService>();
            bool loaded = await pdfService.Load(path);
            if (!loaded) {
                pdfService?.Dispose();
                pdfService = null;
            }

            return pdfService;
        }

        /// <summary>
        /// An existing entry under the same name is disposed and removed first, so Add never meets
        /// a duplicate key.
        /// </summary>
        private async Task Register(IAssetModel model, ICorePdfService service) {

            if (model == null)
                return;

            await semaphore.WaitAsync();
            if (pdfServices.ContainsKey(model.Name)) {
                var value = pdfServices[model.Name];
                pdfServices.Remove(model.Name);
                value?.Dispose();
            }
            pdfServices.Add(model.Name, service);
            semaphore.Release();
            return;
        }

        private async Task<ICorePdfService> RegisteredService(IAssetModel model) {
            if(model == null)
                return null;

            await semaphore.WaitAsync();
            ICorePdfService service = null;
            if (pdfServices.ContainsKey(model.Name))
                service = pdfServices[model.Name];

            semaphore.Release();

            return service;
        }
    }
}
