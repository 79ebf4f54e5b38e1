using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;
using Newtonsoft.Json.Linq;

namespace NorvaNex.Legacy
{
    /// <summary>
    /// Downloads the remote template package, unpacks it under TemplatesDir and tracks the
    /// installed version through a stored key.
    /// </summary>
    public class RichAnnotationServiceLegacy
    {
        // Chave de controle para verificar em qual versão do content remoto está
        private static string RichAnnotationServiceLastModifiedKey = "RichAnnotationServiceLastModifiedKey";

        private IConfigManager configManager;
        private INetworkReachabilty networkReachbilty;
        private IStorageServices storageService;
        private IRDPFileSystem fileSystem;
        private IDeviceInfo deviceInfo;
        private IDownloadManager downloadManager;
        private IZipHelper zipHelper;
        /// <summary>
        /// Lets only one ContentLocalPath run at a time; every exit path releases it before
        /// returning or recursing.
        /// </summary>
        private SemaphoreSlim semaphore;

        /// <summary>
        /// Completed by UpdateConfig with the template URL. UpdateRemoteTemplate waits on it, so no
        /// update runs until the configuration names the template.
        /// </summary>
        private TaskCompletionSource<string> contentUrl;

        /// <summary>
        /// Updated by each UpdateRemoteTemplate. A scheduled pass skips its update if another
        /// update started during its delay.
        /// </summary>
        private int sessionUpdate;

        private bool templateUpdated;

        public RichAnnotationServiceLegacy()
        {
            configManager = RichAnnotationService.InstanceService.Resolve<IConfigManager>();
            networkReachbilty = RichAnnotationService.InstanceService.Resolve<INetworkReachabilty>();
            storageService = RichAnnotationService.InstanceService.Resolve<IStorageServices>();
            fileSystem = RichAnnotationService.InstanceService.Resolve<IRDPFileSystem>();
            deviceInfo = RichAnnotationService.InstanceService.Resolve<IDeviceInfo>();
            downloadManager = RichAnnotationService.InstanceService.Resolve<IDownloadManager>();
            zipHelper = RichAnnotationService.InstanceService.Resolve<IZipHelper>();

            semaphore = new SemaphoreSlim(1);

            contentUrl = new TaskCompletionSource<string>();
        }

        /// <summary>
        /// Takes the template URL from the module list: the "NorvaNex" entry's config value
        /// RichAnnotationTemplateUrl, its placeholders (such as :IXVELIOLibraryDomain) filled in from
        /// the settings. The first URL starts the update schedule; a later, different one replaces
        /// it for the next update.
        /// </summary>
        public async Task UpdateConfig()
        {
            var modules = await configManager.LoadConfig().ConfigureAwait(false);
            string url = null;
            foreach (var module in modules ?? new List<dynamic>())
            {
                if (module is JObject entry && (string)entry["name"] == "NorvaNex")
                {
                    url = (string)(entry["config"] as JObject)?["RichAnnotationTemplateUrl"];
                }
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            url = await RichAnnotationService.InstanceService.Resolve<IUrlService>().ProcessDynamicUrl(url).ConfigureAwait(false);

            if (contentUrl.TrySetResult(url))
            {
                ScheduleUpdate();
            }
            else if (contentUrl.Task.Result != url)
            {
                var next = new TaskCompletionSource<string>();
                next.SetResult(url);
                contentUrl = next;
            }
        }

        /// <summary>
        /// Loops forever through self-calls. It waits 60 seconds while offline or when the last
        /// update didn't finish, and otherwise checks again right away.
        /// </summary>
        public async void ScheduleUpdate()
        {
            // The session is read before the delay, so the comparison at the next check can tell
            // whether an update ran in between.
            int session = sessionUpdate;
            var connection = networkReachbilty.HasInternet();
            if (templateUpdated || !connection)
            {
                await Task.Delay(TimeSpan.FromSeconds(60));
            }
            if (connection && session == sessionUpdate)
            {
                try
                {
                    await UpdateRemoteTemplate();
                }
                catch (Exception)
                {
                    // The update failed; the next pass tries again.
                }
            }
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Retorna o caminho local da forma mais precisa possível
        /// </summary>
        /// <returns></returns>
        public async Task<string> ContentLocalPath()
        {
            await semaphore.WaitAsync();
            // The stored value is the relative template folder, such as "richannotation/<millis>",
            // and not a timestamp alone.
            var pathName = await storageService.GetValue(RichAnnotationServiceLastModifiedKey);

            //Valida se no storage a chave já existe, se não existe baixa a atualização novamente
            if (string.IsNullOrEmpty(pathName))
            {
                pathName = await UpdateRemoteTemplate();
                if (string.IsNullOrEmpty(pathName))
                {
                    //Limpa a flag de update para forçar um novo update no template
                    //Hack para forçar o template a ser atualizado
                    await Task.Delay(TimeSpan.FromSeconds(10));
                    // The semaphore must be released before recursing, because the nested call
                    // waits on it again.
                    semaphore.Release();
                    return await ContentLocalPath();
                }
                else
                {
                    //Seta na chave o valor da última versão do template atualizado
                    await storageService.InsertValue(new Dictionary<string, string>
                        { { RichAnnotationServiceLastModifiedKey, pathName } }, true);
                }
            }

            //Se existe a chave monta o caminho para a pasta app, local onde ficam salvos os templates
            var path = fileSystem.Path.Combine(deviceInfo.TemplatesDir, pathName);
            // The package may nest index.html in subfolders, so the search goes recursive and
            // returns the first path that contains the name.
            path = await this.FinderInPath("index.html", path).ConfigureAwait(false);

            //Valida se a pasta existe realmente, em alguns devices a instalação incompleta de updates pode deixar a base sem a pasta atualização
            var exist = await fileSystem.File.Exists(path);
            if (exist)
            {
                semaphore.Release();
                return path;
            }

            //Se a pasta não existe atualiza a chave para vazio e repete a busca da última versão
            await storageService.InsertValue(new Dictionary<string, string>
                { { RichAnnotationServiceLastModifiedKey, "" } }, true);

            semaphore.Release();
            return await ContentLocalPath();
        }

        /// <summary>
        /// Função monitora se existe versão remota e atualiza-a
        /// </summary>
        /// <returns></returns>
        private async Task<string> UpdateRemoteTemplate()
        {
            var url = await contentUrl.Task;
            // Gives this update a new session token, which makes any pending scheduled pass skip
            // its own update.
            sessionUpdate = DateTime.Now.GetHashCode();

            if (networkReachbilty.HasInternet())
            {
                // Stays true if the update fails or finds nothing new, which makes ScheduleUpdate
                // wait 60 seconds between tries.
                templateUpdated = true;

                //Baixa o template para pasta temp
                //Verifica na nuvem se existe atualizaçãoo
                var lastModified = await this.DynamicShelfUpdated(url);
                if (lastModified <= 0)
                {
                    return null;
                }

                //Fração em zip do template
                var finalPath = await DownloadDynamicTemplate(url, lastModified);
                if (string.IsNullOrEmpty(finalPath))
                {
                    return null;
                }

                //Seta na chave o valor da última versão do template atualizado
                await storageService.InsertValue(new Dictionary<string, string>
                    { { RichAnnotationServiceLastModifiedKey, finalPath } }, true);

                templateUpdated = false;
                return finalPath;
            }

            return null;
        }

        /// <summary>
        /// Função que retorna o valor em milliseconds da data de alteração do arquivo remoto
        /// se o arquivo que está na nuvem a for maior retorna o valor dessa alteração para download e atualização do package
        /// </summary>
        /// <param name="url">Url do package</param>
        /// <returns>double</returns>
        private async Task<double> DynamicShelfUpdated(string url)
        {
            // recupera as informações do request
            var result = await downloadManager.RequestInfo(url);
            var storedPath = await storageService.GetValue(RichAnnotationServiceLastModifiedKey).ConfigureAwait(false);
            var newestVersion = this.ExtractTokenFromRequest(result?.Response);
            // A version counts as new when its millisecond value doesn't appear in the stored
            // folder path. A value of 0 or less means there is no update.
            if (newestVersion > 0 && (string.IsNullOrEmpty(storedPath) || storedPath.IndexOf(newestVersion.ToString(), StringComparison.Ordinal) == -1))
            {
                return newestVersion;
            }

            return 0;
        }

        /// <summary>
        /// Extrai a ultima modificação do arquivo remoto
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private double ExtractTokenFromRequest(IDownloadResponse response)
        {
            if (response == null)
            {
                return 0;
            }

            DateTime lastModifiedDt = DateTime.MinValue;
            if (response?.Headers != null && response.Headers.ContainsKey("Last-Modified"))
            {
                var headerDt = DateTime.MinValue;
                var dateTimeString = response.Headers["Last-Modified"];
                if (DateTime.TryParse(dateTimeString, out headerDt))
                {
                    lastModifiedDt = headerDt;
                }
            }
            // If the header is missing or can't be parsed, the response's own LastModified value
            // is used.
            if (lastModifiedDt == DateTime.MinValue)
            {
                lastModifiedDt = response.LastModified;
            }

            // Converts the date to milliseconds since DateTime.MinValue, which gives a large
            // positive number used as the version.
            return (lastModifiedDt - DateTime.MinValue).TotalMilliseconds;
        }

        /// <summary>
        /// Realiza o download da versão remota e atualiza para pasta do fs
        /// </summary>
        /// <param name="url"></param>
        /// <param name="lastModified">ultima modificação do arquivo remoto</param>
        /// <returns></returns>
        private async Task<string> DownloadDynamicTemplate(string url, double lastModified)
        {
            var customTask = new TaskCompletionSource<string>();
            // The download goes to download/richannotation/<millis>, but it is extracted to
            // richannotation/<millis>, and that relative path is what is returned.
            var finalPath = fileSystem.Path.Combine(deviceInfo.TemplatesDir, "download", "richannotation",
                lastModified.ToString(CultureInfo.InvariantCulture));
            var download = RichAnnotationService.InstanceService.Resolve<IDownloadArgs>();
            download.Method = DownloadMethod.GET;
            download.Type = DownloadType.InDisk;
            download.Url = url;
            download.SaveFileName = finalPath;
            download.Callback += async (result) =>
            {
                // Every branch of the callback sets the result exactly once, so the awaiting
                // caller always resumes.
                if (!result.ResponseSuccess || lastModified <= 0)
                {
                    customTask.SetResult(null);
                    return;
                }

                string filePath = fileSystem.Path.Combine("richannotation",
                    lastModified.ToString(CultureInfo.InvariantCulture));
                string destinationFolder = fileSystem.Path.Combine(deviceInfo.TemplatesDir,
                    filePath);
                try
                {
                    //Descopacta na pasta templates
                    await zipHelper.ExtractZip(result.FullPath, destinationFolder, 0)
                        .ConfigureAwait(false);
                } 
                catch(Exception ex)
                {
                    customTask.SetResult(null);
                    return;
                }

                // The archive is deleted only after a successful extraction. On failure it stays
                // on disk.
                await fileSystem.File.Delete(result.FullPath).ConfigureAwait(false);

                customTask.SetResult(filePath);
            };

            downloadManager.Request(download);

            var response = await customTask.Task;

            return response;
        }

        /// <summary>
        /// Procura o arquivo dentro da pasta do package, caso não ache é necessário fazer uma reinstalaçao
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private async Task<string> FinderInPath(string fileName, string path)
        {
            var files = await fileSystem.Directory.GetFiles(path);
            foreach (var f in files)
            {
                if (f.Contains(fileName))
                {
                    return f;
                }
            }
            var directories = await fileSystem.Directory.GetDirectories(path);
            // Returns null when nothing is found, and the caller then checks Exists with that null
            // path.
            string result = null;
            foreach (var f in directories)
            {
                var innerFile = await this.FinderInPath(fileName, f);
                result = innerFile;
                if (!string.IsNullOrEmpty(result))
                {
                    break;
                }
            }
            return result;
        }

    }
}
