/*
 * Prepares ZIP assets by unpacking the downloaded archive into a directory at the asset's local
 * path, and it counts an asset as initialized once that directory exists. The dependencies are
 * resolved from the IoC container on first use through the lazy properties. Unload, Initialize and
 * Process do no work and complete at once.
 */
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System;
using System.Threading.Tasks;
using MvvmCross;

namespace CyriLia.Framework.Manager.Assets {

    [LazySingletonIoC]
    public class AssetTypeZip : IAssetTypeZip {

        private IRDPFileSystem fileSystem;
        private IZipHelper zipHelper;
        private IEditionService editionService;

        private IRDPFileSystem FileSystem {
            get { return fileSystem ?? (fileSystem = MvvmCross.Mvx.IoCProvider.Resolve<IRDPFileSystem>()); }
        }

        private IZipHelper ZipHelper {
            get { return zipHelper ?? (zipHelper = MvvmCross.Mvx.IoCProvider.Resolve<IZipHelper>()); }
        }

        private IEditionService EditionService {
            get { return editionService ?? (editionService = MvvmCross.Mvx.IoCProvider.Resolve<IEditionService>()); }
        }

        public Task Unload() {
            return Task.FromResult<int>(0);
        }

        public async Task<bool> Initialized(IAssetModel model) {
            return (await ContentPath(model)) != null;
        }

        /// <summary>
        /// The downloaded archive is a file at the same path that will hold the unpacked directory.
        /// It is therefore extracted to path + "_temp", the file is deleted, and the temporary
        /// directory is moved onto the freed path. The result is whether that directory exists
        /// afterwards; any exception is sent as a system message and gives false.
        /// </summary>
        public async Task<bool> Prepare(IAssetModel model) {
            bool status = true;
            try {
                
                var zipPath = EditionService.AssetLocalPath(model);
                
                bool zipExist = await FileSystem.File.Exists(zipPath);

                bool directoryExist = await FileSystem.Directory.Exists(zipPath);

				// Si zip existe y directorio asset es tratado como un archivo  => descomprimir zip y renombrar contenido.
				if (zipExist && !directoryExist) {

					var tempPath = zipPath + "_temp";
					await ZipHelper.ExtractZip(zipPath, tempPath, 0);

					//Eliminamos archivo temporal utilizado para descomprimir los recursos
					await FileSystem.File.Delete(zipPath);

					//Renombramos directorio temporal a asset
					await FileSystem.Directory.Move(tempPath, zipPath);
                }
                else if (zipExist)
					await FileSystem.File.Delete(zipPath); //eliminar archivo zip ya que ya esta procesado

				status = await FileSystem.Directory.Exists(zipPath);
            }
            catch (System.Exception ex) {

                IxvelioSystemMessage.Create(SystemMessageType.OperationError, ex).Send();

                status = false;
            }


            return status;
        }

        /// <summary>
        /// Gives null when the directory is absent, and Initialized decides on that same check.
        /// </summary>
        public async Task<string> ContentPath(IAssetModel model)
        {
            var path = EditionService.AssetLocalPath(model);
            if (await FileSystem.Directory.Exists(path))
                return path;

            return null;
        }

        /// <summary>
        /// Yields default(T) without reading the model or the arguments.
        /// </summary>
        public Task<T> Process<T>(IAssetModel model, IAssetArguments arguments)
        {
            return Task.FromResult<T>(default(T));
        }

        public Task<bool> Initialize(IAssetModel model) {
            return Task.FromResult<bool>(true);
        }
    }
}
