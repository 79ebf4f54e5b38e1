/*
 * Stores string values per key as files under the device's "storage" directory, naming each file
 * by an MD5 hash of the key joined to the current credential level's id, so one key maps to a
 * separate file for each level. The constructor starts the folder setup without waiting for it,
 * and that setup completes FolderPath. InsertValue and GetValue await FolderPath before touching
 * disk. Those two methods and the cache clearing run one at a time on a single-slot semaphore. A
 * successful login or a logout empties the in-memory dictionary.
 */
using CyriLia.Framework.Authentication;
using CyriLia.Framework.IO;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Storage
{
    [LazySingletonIoC(SpecificType = typeof(IStorageServices))]
    public class StorageServices : IStorageServices
    {
        private readonly IRDPFileSystem fileSystem;
        private readonly IAuthService authService;
        private readonly IDeviceInfo deviceInfo;
        private readonly ICryptoService cryptoService;
      
        private Dictionary<string, string> cache;
        /// <summary>
        /// Completed by ProcessFolderPath once the storage directory exists; readers and writers
        /// await its Task so no file access starts before the directory is ready.
        /// </summary>
        private TaskCompletionSource<string> FolderPath;
        /// <summary>
        /// One slot, so InsertValue, GetValue and CleanCache never overlap.
        /// </summary>
        private SemaphoreSlim semaphore;
      
        public StorageServices(
            IRDPFileSystem fileSystem, 
            IAuthService authService, 
            IDeviceInfo deviceInfo,
            ICryptoService cryptoService
        )
        {
            this.fileSystem = fileSystem;
            this.authService = authService;
            this.deviceInfo = deviceInfo;
            this.cryptoService = cryptoService;
         
            this.cache = new Dictionary<string, string>();
            this.FolderPath = new TaskCompletionSource<string>();
          
            // Both a login and a logout change the level, and each one empties the in-memory
            // dictionary.
            this.authService.AuthenticationLogout += AuthServiceOnAuthenticationLogout;
            this.authService.AuthenticationSuccess += AuthServiceOnAuthenticationSuccess;
            semaphore = new SemaphoreSlim(1);
            // Not awaited: the constructor returns at once, and FolderPath carries the finished
            // folder to later callers.
            ProcessFolderPath();
        }

        private async void ProcessFolderPath()
        {
            // The folder is SystemDir combined with "storage"; it is created only when missing.
            var folder = fileSystem.Path.Combine(deviceInfo.SystemDir, "storage");
            if (! await fileSystem.Directory.Exists(folder))
            {
                await fileSystem.Directory.Create(folder);
            }

            FolderPath.SetResult(folder);
        }

        private void AuthServiceOnAuthenticationSuccess(Model.ICredentialLevelModel currentLevel)
        {
            CleanCache();
        }

        private void AuthServiceOnAuthenticationLogout()
        {
            CleanCache();
        }

        private async void CleanCache()
        {
            // Clearing waits its turn so it cannot interleave with InsertValue replacing the
            // dictionary.
            await semaphore.WaitAsync();
            this.cache.Clear();
            semaphore.Release();
        }

        public async Task InsertValue(Dictionary<string, string> map, bool overrideContent)
        {
            // A null or empty map returns before the semaphore is taken, so nothing is written.
            if (map == null || map.Count == 0)
            {
                return;
            }
            
            await semaphore.WaitAsync();
            try
            {
            // The level id goes into every file name, so values belong to the active level, or to
            // the everyone level when none is active.
            var idFk = await GetActiveLevelIdFK().ConfigureAwait(false);
            var folder = await FolderPath.Task.ConfigureAwait(false);
            foreach (var key in map.Keys)
            {
                var value = map[key];
                // Null or empty values are skipped, so any file already stored for that key stays
                // as it was.
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                var fileName = MD5.Hash(key + idFk) + ".s";
                var path = fileSystem.Path.Combine(folder, fileName);
                
                // With overrideContent false, existing files are kept and only missing ones are
                // written; with true, each file is deleted and written again.
                if (overrideContent || ! await fileSystem.File.Exists(path))
                {
                    await fileSystem.File.Delete(path);
                    var bytes = Encoding.UTF8.GetBytes(value);
                    
                    using (MemoryStream stream = new MemoryStream(bytes))
                    {
                        // The encoded bytes are written through the concrete CryptoService only;
                        // with any other ICryptoService implementation, nothing is written after
                        // the delete.
                        if (cryptoService is CryptoService cs)
                        {
                            await cs.Write(stream, path).ConfigureAwait(false);
                        }
                    }
                }
            }
      
            // Replaces the dictionary with a copy of the whole map, including the entries skipped
            // above.
            this.cache = new Dictionary<string, string>(map); //copia dos dados
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<string> GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
          
            string value = null;
            await semaphore.WaitAsync();
            try
            {
            var idFk = await GetActiveLevelIdFK().ConfigureAwait(false);
            var folder = await FolderPath.Task.ConfigureAwait(false);

            // Uses the same naming as InsertValue, so a key finds the file written under the same
            // level.
            var fileName = MD5.Hash(key + idFk) + ".s";
            var path = fileSystem.Path.Combine(folder, fileName);
      
            // A missing file leaves value null, which is returned as is.
            if (await fileSystem.File.Exists(path))
            {
                using (Stream stream = await fileSystem.File.OpenRead(path))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            value =  await reader.ReadToEndAsync().ConfigureAwait(false);
                        }
                    }
                }
            }

            }
            finally
            {
                // Released in finally, so an exception from the auth service or the file system
                // does not leave the semaphore held.
                semaphore.Release();
            }
            return value;
        }

        private async Task<int> GetActiveLevelIdFK()
        {
            // Falls back to EveryoneLevel when no level is active.
            var level = await authService.ActiveLevel();
            if (level == null)
            {
                level = await authService.EveryoneLevel();
            }

            return level.Id;
        }
    }
}
