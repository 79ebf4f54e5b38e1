using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.Manager.RichPacks
{
    /// <summary>
    /// Raised with the pack's id and the pack that was built for it.
    /// </summary>
    public delegate void RichPackHandler(string richPackId, IRichPack pack);
    public delegate void PageDownloaded(IPageModel page);
    public delegate void PageStatusUpdated(IPageModel page);

    /// <summary>
    /// Downloads edition pages, keeps their download status in step with the filesystem and loads
    /// their RichPacks.
    /// </summary>
    public interface IRichPackService
    {
        /// <summary>
        /// Propriedade para substituir o método padrão de montagem da requisição de download de páginas.
        /// </summary>
        Func<IDownloadArgs, IPageModel, Task<IDownloadArgs>> PreparePageRequest { get; set; }

        /// <summary>
        /// Evento de notificação da página baixada.
        /// </summary>
        event PageDownloaded PagesDownloaded;

        /// <summary>
        /// Faz o download de uma lista de páginas.
        /// </summary>
        /// <param name="newPages">Lista das páginas a serem baixadas.</param>
        /// <returns>Retorna a task de download.</returns>
        [Obsolete]
        Task DownloadPages(List<IPageModel> newPages, bool validateStatus = true);
        /// <summary>
        /// With validateStatus set, page status is checked before downloading; requestPriority asks
        /// for these pages to go ahead of others.
        /// </summary>
        Task Download(List<IPageModel> newPages, bool validateStatus = true, bool requestPriority = true);
        /// <summary>
        /// Downloads an edition's pages; a null filterSections applies no section filter.
        /// </summary>
        Task Download(IEditionModel model, List<string> filterSections = null, bool validateStatus = true);
        /// <summary>
        /// Faz o download de uma página passada com parâmetro.
        /// </summary>
        /// <param name="page">Paǵina a ser baixada.</param>
        /// <returns>Retorna a task do download.</returns>
        Task DownloadPage(IPageModel page);
        /// <summary>
        /// Moves a page ahead in the download order and returns it.
        /// </summary>
        Task<IPageModel> RequestPriority(IPageModel page);

        /// <summary>
        /// Corrige o status do download da página buscando dados do filesystem.
        /// </summary>
        /// <param name="page">Página a ter o status corrigido.</param>
        /// <returns>Retorna a task de correção.</returns>
        Task<IPageModel> CorrectDownloadStatus(IPageModel page, bool validateStatus = true, int transaction = -1, bool prepareToDownload = true);

        /// <summary>
        /// Carrega um RichPack a partir de um accesskey de uma página passada como parâmetro.
        /// </summary>
        /// <param name="page">Página da edição.</param>
        /// <returns>Retorna o RichPack em uma task.</returns>
        Task<IRichPack> LoadRichPack(IPageModel page);
        /// <summary>
        /// Resets the stored download status of every page of the given edition.
        /// </summary>
        Task ResetDownloadStatus(int idEdition);
    }
}
