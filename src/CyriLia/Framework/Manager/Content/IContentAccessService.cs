/*
 * Declares content access. It covers CanUse checks for editions and pages, download filtering,
 * authorization, download-access tokens, render checks for subs and request preparation. The
 * edition and page CanUse checks, AuthorizedToDownload and CanRender each have a settable Custom
 * delegate of the same shape. IContentDownloadAccess carries a token, an expiry and IsValid.
 */
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Content
{
    public interface IContentAccessService
    {
        bool ControlAccessEnabled { get; set; }

        Task<bool> CanUse(IEditionModel model);

        Task<bool> CanUse(IEditionModel model, bool verifyOnServer);

        Func<IEditionModel, Task<bool>> CustomCanUseEdition { get; set; }

        Task<bool> CanUse(IPageModel model);

        Func<IPageModel, Task<bool>> CustomCanUsePage { get; set; }

        Task<List<IPageModel>> AuthorizedToDownload(List<IPageModel> list);

        Func<List<IPageModel>, Task<List<IPageModel>>> CustomAuthorizedToDownload { get; set; }

        Task<bool> IsAuthorized(IEditionModel model);

        Task AuthorizeAccess(List<IEditionModel> models, IContentDownloadAccess contentAccess = null);

        /// <summary>
        /// DownloadAccess(null) compiles only with a cast, because the null literal fits both the
        /// IEditionModel and the int? first parameter.
        /// </summary>
        Task<IContentDownloadAccess> DownloadAccess(IEditionModel model, ICredentialLevelModel user = null);

        Task<IContentDownloadAccess> DownloadAccess(int? editionId, int? credentialLevelId = null);

        Task<bool> CanRender(ISub sub);

        Func<ISub, Task<bool>> CustomCanRenderSub { get; set; }

        Task<IDownloadArgs> PrepareRequest(IDownloadArgs args);
    }

    public interface IContentDownloadAccess
    {
        string Token { get; set; }

        DateTime ExpireAt { get; set; }

        bool IsValid();
    }
}
