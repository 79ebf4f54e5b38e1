/*
 * Declares the edition service. It covers lookup, loading, reading history, paged listing, remote
 * search, synchronisation, removal from disk, local paths and category listings. The aliases
 * shorten the model names, so IEdition is IEditionModel, IPage is IPageModel and ICategory is
 * ICategoryModel. Callers hook in through Func properties that return Tasks, through list and
 * per-edition events, and through the ForceEditionStructureRemoteUpdate flag.
 */
using IEdition = CyriLia.Framework.Model.IEditionModel;
using IAuthor = CyriLia.Framework.Model.IAuthorModel;
using IPage = CyriLia.Framework.Model.IPageModel;
using IAsset = CyriLia.Framework.Model.IAssetModel;
using ICategory = CyriLia.Framework.Model.ICategoryModel;
using CyriLia.Framework.Net;
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;

namespace CyriLia.Framework.Manager.Edition
{
    public interface IEditionService
    {
        /// <summary>
        /// Receives the download arguments together with their edition and returns a Task of
        /// arguments, so a handler can adjust the request asynchronously. If handlers are combined
        /// with +=, only the last one's Task is returned.
        /// </summary>
        Func<IDownloadArgs, IEdition, Task<IDownloadArgs>> PrepareEditionRequest { get; set; }
        Func<List<IEdition>, Task> NewRestrictedContent { get; set; }
        Func<List<IEdition>, Task> NewPublicContent { get; set; }

        /// <summary>
        /// The list events use EditionListHandler. The per-edition events use EditionHandler, which
        /// passes both an edition and an integer id.
        /// </summary>
        event EditionListHandler EditionListUpdating;
        event EditionListHandler EditionListUpdated;
        event EditionListHandler EditionListUpdateFail;

        event EditionHandler EditionLoading;
        event EditionHandler EditionLoaded;
        event EditionHandler EditionLoadFail;
        event EditionHandler EditionContentRemoved;

        bool ForceEditionStructureRemoteUpdate { get; set; }

        Task AddReadingPermission(IEdition model);
        Task AddVisualizationPermission(IEdition model);
        [Obsolete("Utilizar novas funções")]
        Task<IEdition> GetEdition(int id);
        /// <summary>
        /// Takes an Expression rather than a delegate, so an implementation can inspect or
        /// translate the predicate instead of only running it.
        /// </summary>
        Task<IEdition> Edition(Expression<Func<IEdition, bool>> expression);
        Task<IEdition> GetOrCreateEdition(int id);
        Task<List<IEdition>> EditionsAvailable();
        Task<List<IEdition>> EditionsDownloaded();
        Task<List<IEdition>> EditionsDownloaded(bool allUser);
        Task<List<IEdition>> EditionsFragmentsDownloaded();

        Task<IPage> LastPageRead(IEdition edition);
        Task RegisterPageRead(IPage page);
        Task<List<IEditionHistoryReading>> LastEditionsRead(int quantity);
        Task<IPage> PageFromPosition(IEdition model, int index);
        Task<IPage> PageFromPageSetId(int pageSetId);
        Task<IPage> PageFromPageSetId(string pageSetId);

        void ResetEditionListPage();
        /// <summary>
        /// The defaults are page -1 and both content flags true, so LoadEditionList() means
        /// LoadEditionList(-1, true, true). Being optional values, these defaults are compiled into
        /// each caller.
        /// </summary>
        Task<List<IEdition>> LoadEditionList(int page = -1, bool freeContent = true, bool ownedContent = true);

        /// <summary>
        /// Obsolete and callback-based. Its note names RemotePublicOldestEdition and
        /// RemotePrivateOldestEdition, which return Tasks instead of taking an Action that defaults
        /// to null.
        /// </summary>
        [Obsolete("Use  RemotePublicOldestEdition ou RemotePrivateOldestEdition")]
        void LoadOldestEdition(Action<IEdition> callback = null);
        Task<IEdition> RemotePublicOldestEdition();
        Task<IEdition> RemotePrivateOldestEdition();
        /// <summary>
        /// LoadEdition(null) does not compile without a cast, because a null literal fits both the
        /// string overload and the edition overload.
        /// </summary>
        Task<IEdition> LoadEdition(int editionId);
        Task<IEdition> LoadEdition(string editionName);
        Task<IEdition> LoadEdition(IEdition model);
        Task<IEdition> RemotePublicEdition(int editionId);
        Task<IEdition> RemotePrivateEdition(int editionId);

        [Obsolete]
        Task<IEdition> LoadEditionWithModel(IEdition edition);

        Task<bool> EditionWasRemoteUpdated(int editionId);
        Task<bool> EditionWasRemoteUpdated(IEdition model);

        /// <summary>
        /// Obsolete. Its note names the public, user and store edition searches that follow.
        /// </summary>
        [Obsolete("Use SearchInPublicEditions, SearchInUserEditions ou SearchInStoreEditions")]
        Task<List<IEdition>> SearchInEdition(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInPublicEditions(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInUserEditions(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInStoreEditions(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInPublicMetadata(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInUserMetadata(Dictionary<string, object> filter);
        Task<List<IEdition>> SearchInStoreMetadata(Dictionary<string, object> filter);
        /// <summary>
        /// The facetable searches return editions, authors and labels together in one
        /// IEditionFacetable, instead of a plain edition list.
        /// </summary>
        Task<IEditionFacetable> SearchInPublicFacetable(Dictionary<string, object> filter);
        Task<IEditionFacetable> SearchInUserFacetable(Dictionary<string, object> filter);
        Task<IEdition> UpdateLocalEditionStructure(IEdition newEdition);
        Task<List<IEdition>> SynchronizeEditions(List<IEdition> editions, bool removeOldEditions);
        /// <summary>
        /// Five overloads. The id and edition forms return Task&lt;bool&gt;, while the page, asset
        /// and edition-with-sections forms return a plain Task. RemoveFromDisk(null) needs a cast
        /// to choose among the reference overloads.
        /// </summary>
        Task<bool> RemoveFromDisk(int editionId);
        Task<bool> RemoveFromDisk(IEdition edition);
        Task RemoveFromDisk(IPage model);
        Task RemoveFromDisk(IAsset model);
        Task RemoveFromDisk(IEdition model, List<string> sections);
        Task<string> ConfigPath(IPage model);
        Task<bool> HasReadingPermission(IEdition edition);
        Task<long> EditionSizeInDisk(IEdition edition);
        string RichPackTempLocalPath(IEdition model);
        string RichPackTempLocalPath(IPage model);
        string RichPackLocalPath(IPage model);
        string AssetLocalPath(IAsset model);

        Task<List<IEdition>> ListLocalPublicEditionsFromCategory(ICategory category);
        Task<List<IEdition>> ListLocalStoreEditionsFromCategory(ICategory category);
        Task<List<IEdition>> ListLocalPrivateEditionsFromCategory(ICategory category);
        Task<List<IEdition>> ListLocalAllEditionsFromCategory(ICategory category);
        Task<List<IEdition>> ListRemotePublicEditionsFromCategory(ICategory category, int page, Dictionary<string, object> filters = null);
        Task<List<IEdition>> ListRemoteStoreEditionsFromCategory(ICategory category, int page, Dictionary<string, object> filters = null);
        Task<List<IEdition>> ListRemotePrivateEditionsFromCategory(ICategory category, int page, Dictionary<string, object> filters = null);
        /// <summary>
        /// Here filters is required and comes before page, unlike the category listings, where it
        /// is optional and last.
        /// </summary>
        Task<List<IEdition>> ListRemotePublicEditionsFromFilters(Dictionary<string, object> filters, int page);
        Task<List<IEdition>> ListRemotePrivateEditionsFromFilters(Dictionary<string, object> filters, int page);
        Task<List<IEdition>> ListRemoteStoreEditionsFromFilters(Dictionary<string, object> filters, int page);
        Task<List<IEdition>> ListRemoteInterests(Dictionary<string, object> filters, int page);
    }
}
