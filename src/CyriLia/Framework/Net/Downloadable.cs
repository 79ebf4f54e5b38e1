using System.Collections.Generic;
using CyriLia.Framework;
using CyriLia.Framework.Net;
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Modules;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Net
{
    public enum DownloadMethod
    {
        POST,
        /// <summary>
        /// The JSON variants send a JSON body rather than form fields.
        /// </summary>
        POSTJSON,
        GET,
        PUT,
        HEAD,
        DELETE,
        PATCHJSON,
        USE_CACHE
    }

    /// <summary>
    /// Tipo de Retorno
    /// </summary>
    public enum DownloadType
    {
        /// <summary>
        /// Undefined is the default, so a new args object has no return type chosen until one is
        /// set.
        /// </summary>
        Undefined,
        /// <summary>
        /// InMemory keeps the result in Response.Content, while InDisk writes it to a file whose
        /// path is in FullPath.
        /// </summary>
        InMemory,
        InDisk
    }

    public interface IDownloadRequest : IDisposable
    {
        string DebuggableResource { get; }
        string Url { get; set; }
    }

    public interface IDownloadResponse : IDisposable
    {
        string Content { get; }

        string ErrorMessage { get; }

        int ContentLength { get; }

        DateTime LastModified { get; }

        System.Net.HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// IsUpToDate tells whether the given date is at least as recent as the server copy, so a
        /// cached file can be kept.
        /// </summary>
        bool IsUpToDate(DateTime date);

        string DebuggableResource { get; }

        IDictionary<string, string> Headers { get; }
    }

    public interface IDownloadResult : IDisposable
    {
        IDownloadRequest Request { get; set; }
        IDownloadResponse Response { get; set; }

        string FullPath { get; set; }

        /// <summary>
        /// Shortcut to Response.

        /// <returns>true if response succeeded.</returns>
        /// </summary>
        bool ResponseSuccess { get; }

        DateTime RequestStarted { get; set; }

        DateTime RequestCompleted { get; set; }
    }

    /// <summary>
    /// Parametro a Enviar Para o servidor durante um download
    /// </summary>
    public interface IDownloadParameter
    {
        string Name { get; set; }
        object Value { get; set; }
        ParameterType Type { get; set; }
    }

    /// <summary>
    /// Exemplo de dados a Serem preenchidos
    /// </summary>
    public interface IDownloadArgs
    {
        DownloadMethod Method { get; set; }
        DownloadType Type { get; set; }
        string Url { get; set; }
        int TimeOut { get; set; }
        string DownloadId { get; set; }
        string SaveFileName { get; set; }
        IUrlServiceModel UrlServiceModel { get; set; }
        /// <summary>
        /// IgnoreCache skips a cached copy, and UpdateCacheIfPossible refreshes the cache with the
        /// result.
        /// </summary>
        bool IgnoreCache { get; set; }
        bool UpdateCacheIfPossible { get; set; }
        List<IDownloadParameter> Parameters { get; set; }
        /// <summary>
        /// Callback que retorna o progresso do download
        /// </summary>
        Action<IDownloadProgress> DownloadProgress { get; set; }
        Action<IDownloadResult> Callback { get; set; }

        IDownloadParameter AddParameter(string name, object value, ParameterType type = ParameterType.GetOrPost);
        IDownloadParameter AddParameter(IDownloadParameter parameter);
        /// <summary>
        /// HashToken is read-only and is derived from the request data.
        /// </summary>
        string HashToken {get;}
    }

    // Obtém o progresso de uma operação de download.
    public interface IDownloadProgress
    {
        long TotalSize { get; set; }
        long DownloadedSize { get; set; }
        /// <summary>
        /// Progress comes from DownloadedSize over TotalSize, so with 512 of 1024 bytes it is half
        /// done. A TotalSize of zero leaves it undefined.
        /// </summary>
        float Progress { get; }
        /// <summary>
        /// Velocidade em Bytes
        /// </summary>
        float Speed { get; }
        /// <summary>
        /// Velocidade em Kilobyte
        /// </summary>
        float SpeedInKb { get; }
        /// <summary>
        /// Velocidade em Megabyte
        /// </summary>
        float SpeedInMb { get; }
    }

    public interface IDownloadResquetService
    {
        string TempFolderPath { get; set; }
        /// <summary>
        /// Downloads of the InDisk type can use TempFolderPath to stage their files.
        /// </summary>
        Task<IDownloadResult> ExecuteRequest(IDownloadArgs args);
    }
        
    public interface IDownloadProgressCentral
    {
        /// <summary>
        /// Definie o valor do Progresso
        /// </summary>
        /// <param name="downloadId"></param>
        void SetProgress(string downloadId, IDownloadProgress progress);
        /// <summary>
        /// Subescrever para a notificação do progresso
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="onProgress"></param>
        void SubscribeProgressNotification(string downloadId, Action<IDownloadProgress> onProgress);
        /// <summary>
        /// Subescrever para a notificação do progresso em tempo REAL
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="onProgress"></param>
        void SubscribeOnLiveProgressNotification(string downloadId, Action<IDownloadProgress> onProgress);
        /// <summary>
        /// Retirar a Subcrição de progresso de um determino donwload
        /// </summary>
        /// <param name="downloadId"></param>
        void UnsubscribeProgressNotification(string downloadId);
        Manager.Edition.IEditionProgressCentral EditionProgress { get; }
        /// <summary>
        /// WaitingDownload waits for the download with the given id to finish.
        /// </summary>
        Task WaitingDownload(string downloadId);
    }

    public interface IDownloadManager
    {
        /// <summary>
        /// Método será Executado antes de realizar um pedido
        /// </summary>
        Func<IDownloadArgs, Task<IDownloadArgs>> PrepareRequest { get; set; }
        /// <summary>
        /// Método será Executado depois de realizar um download
        /// </summary>
        Action<IDownloadResult> RequestCompleted { get; set; }
        /// <summary>
        /// Usar a função Execute
        /// </summary>
        /// <param name="args"></param>
        [Obsolete("Use a função Execute")]
        void Request(IDownloadArgs args);
        /// <summary>
        /// Executar Uma Transacção
        /// </summary>
        void RequestService(IDownloadArgs args);
        /// <summary>
        /// Obtem a Info dos Headers do Primeiro Serviço, sem Download
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        Task<IDownloadResult> RequestServiceInfo(IUrlServiceModel service);
        /// <summary>
        /// Obtem a Info dos Headers de Uma Url, sem Download
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        Task<IDownloadResult> RequestInfo(string url);
        /// <summary>
        /// Executar Uma Transacção e Retorna o Resultado
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        Task<IDownloadResult> Execute(IDownloadArgs args);
    }

    public interface IPublishService
    {
        /// <summary>
        /// Requests are queued under a group name, with "undefined" used when none is given.
        /// </summary>
        void Send(IDownloadArgs args, string group = "undefined");
    }

    public interface IEditionSectionProgress
    {
        string Name { get; set; }
        int TotalPages { get; set; }
        int DownloadedPages { get; set; }
        int DownloadProgress { get; set; }
        string DownloadProgressString { get; set; }
        /// <summary>
        /// Process works out this section's page counts and progress from the given pages.
        /// </summary>
        Task Process(List<IPageModel> pages);
    }

    public interface IControlExecutionSuspendApp : IDisposable
    {
        /// <summary>
        /// TaskCompleted reports whether the work finished, and FinalizeAction runs when the work
        /// ends.
        /// </summary>
        Func<Task<bool>> TaskCompleted { get; set; }
        Action FinalizeAction { get; set; }
        Task<bool> Initialize();
    }
}
