/*
 * Declares the contracts for the app's stored records, plus a fluent query type. The records
 * include editions and their pages, offers, reading history, ratings, highlights, annotations,
 * watermarks and purchases. Most extend IModel and IModelBase and reach a related record through
 * an integer key paired with an async accessor, as EditionFK with Edition(). Child collections,
 * such as an edition's pages or an offer tree's contexts, are read and changed through async list
 * methods. Records synced with a server extend ISyncModel. IQuery<T> chains Where, OrderBy and
 * Take, then runs through Count or AsList.
 */
using CyriLia.Framework.Net;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Manager.Content;
using System.Linq.Expressions;

namespace CyriLia.Framework.Model
{
    public interface IUrlServiceModel : IModel, IModelBase
    {
        /// <summary>
        /// Reading the URL is async, but replacing it through the Url(string) overload is
        /// synchronous, so the change itself cannot be awaited.
        /// </summary>
        Task<string> Url();
        void Url(string newUrl);
        DownloadMethod HttpMethod { get; set; }
        ServiceType ServiceType { get; set; }
        /// <summary>
        /// Each parameter model carries a ServiceId property, the integer field that ties it to a
        /// service.
        /// </summary>
        Task<List<IUrlParameterModel>> Parameters();
    }

    public interface IUrlParameterModel : IModel, IModelBase
    {
        int Id { get; set; }
        bool Dynamic { get; set; }
        int ServiceId { get; set; }
        string Key { get; set; }
        /// <summary>
        /// Value has only a setter; the stored value can be read back only by awaiting GetValue.
        /// </summary>
        string Value { set; }
        ParameterType Type { get; set; }
        Task<string> GetValue();
    }


    public interface IStorageModel : IModel, IModelBase
    {
        string Key { get; set; }
        string Value { get; set; }
        int CredentialLevelFK { get; set; }
    }

    /// <summary>
    /// Members take implicit values 0 to 5 in declaration order, so inserting or reordering members
    /// changes the number of every later one. IPurchaseProductModel and IPurchaseTicketModel both
    /// type their Type property with this enum.
    /// </summary>
    public enum PaymentType
    {
        NoConsumable,
        Consumable,
        Subscription,
        Code,
        MetaWeb,
        Purchase
    }

    public interface IPurchaseProductModel : IModel, IModelBase
    {
        string Title { get; set; }
        string Description { get; set; }
        string ProductId { get; set; }
        /// <summary>
        /// Currency and Price are strings, so any arithmetic on a price needs parsing first.
        /// </summary>
        String Currency { get; set; }
        String Price { get; set; }
        PaymentType Type { get; set; }
    }

    /// <summary>
    /// Not an IModel; holds separate Android, iOS and generic product ids for one credit product,
    /// with Value and ExpirationDays as integers.
    /// </summary>
    public interface ICreditModel
    {
        string AndroidProductId { get; set; }
        int ExpirationDays { get; set; }
        string IosProductId { get; set; }
        string ProductId { get; set; }
        string Name { get; set; }
        string Price { get; set; }
        int SystemId { get; set; }
        int Value { get; set; }
        string Currency { get; set; }
    }

    public interface IEditionFragment : IModel, IModelBase
    {
        int EditionFK { get; set; }
        Task<IEditionModel> Edition();
        int CredentialLevelFK { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();
        DateTime Created { get; set; }
        DateTime LastUpdated { get; set; }
        /// <summary>
        /// ExpirationAsDateTime is nullable, unlike Created and LastUpdated, so callers must handle
        /// a fragment with no expiration value; the Expired flag is a separate settable bool.
        /// </summary>
        DateTime? ExpirationAsDateTime { get; set; }
        IList<string> PageSets { get; set; }
        string Title { get; set; }
        string Thumb { get; set; }
        string Signature { get; set; }
        bool Sample { get; set; }
        bool Rented { get; set; }
        bool Expired { get; set; }
        string Size { get; set; }
        int NumberOfPages { get; set; }
        int RentValue { get; set; }
        int PublicationId { get; set; }
        /// <summary>
        /// Signature is a plain settable value while ComputeSignature produces one asynchronously,
        /// so comparing the two needs an await.
        /// </summary>
        Task<string> ComputeSignature();
    }

    public interface IWrapperLibrarySubscription
    {
        string Title { get; set; }
        string Description { get; set; }
        string ProductId { get; set; }
        String Price { get; set; }
    }

    public interface IThumbModel
    {
        string ThumbUri { get; set; }
        string ThumbUriForHtml { get; set; }
        string ThumbLocal { get; set; }
    }

    /// <summary>
    /// A page also carries the three thumbnail fields from IThumbModel.
    /// </summary>
    public interface IPageModel : IModel, IModelBase, IThumbModel
    {
        string VersionStr { get; set; }
        /// <summary>
        /// Version has no setter; among the version members only VersionStr can be assigned.
        /// </summary>
        Version Version { get; }
        int SectionId { get; set; }
        int SectionIndex { get; set; }
        string SectionName { get; set; }
        string SectionDescription { get; set; }
        int PageSetId { get; set; }
        string Title { get; set; }
        /// <summary>
        /// OrderIndex is marked obsolete and typed as a string; Order is the integer ordering
        /// member on the same interface.
        /// </summary>
        [Obsolete]
        string OrderIndex { get; set; }
        int Order { get; set; }
        string PageLabel { get; set; }
        string RichPack { get; set; }
        /// <summary>
        /// RichPackName has no setter, unlike RichPack and RichPackSize.
        /// </summary>
        string RichPackName { get; }
        long RichPackSize { get; set; }
        DateTime LastUpdate { get; set; }
        /// <summary>
        /// PageToken is obtained by awaiting a method, not read from a property.
        /// </summary>
        Task<string> PageToken();
        int EditionFK { get; set; }
        Task<IEditionModel> Edition();
        string CryptoAnalytics { get; set; }
        string Analytics { get; set; }
        string Bookmark { get; set; }
        string Frame { get; set; }
        int Relationship { get; set; }
        string CryptoThumb { get; set; }
        string Layout { get; set; }
        PublicationOrientation Orientation { get; set; }
        PublicationNavigation Navigation { get; set; }

        /// <summary>
        /// Per-page download state is a status plus four double measures: progress, speed,
        /// requested and completed amounts.
        /// </summary>
        EditionDownloadStatus DownloadStatus { get; set; }
        double DownloadProgress { get; set; }
        double DownloadSpeed { get; set; }
        double DownloadRequest { get; set; }
        double DownloadCompleted { get; set; }
        bool Rented { get; set; }
    }

    /// <summary>
    /// Pode Guardar a Resposta de Um Servidor e actualiza os dados na class atravez de parsing
    /// </summary>
    public interface IOfferModel : IModel, IModelBase, IThumbModel
    {
        int ServerId { get; set; }
        int CredentialLevelFk { get; set; }
        int OfferTreeFk { get; set; }
        bool AllowFullDownload { get; set; }
        string About { get; set; }
        string CourseObject { get; set; }
        string Description { get; set; }
        int Duration { get; set; }
        string LevelName { get; set; }
        string OfferName { get; set; }
        string OpeningText { get; set; }
        int Position { get; set; }
        string ProgramContent { get; set; }
        double Progress { get; set; }
        bool PublicAccess { get; set; }
        double Rating { get; set; }
        bool ShowRestrictedContent { get; set; }
        string VideoUrl { get; set; }
        int Workload { get; set; }
        string RestrictedContentRole { get; set; }
        string RestrictedContentRoleTitle { get; set; }

        /// <summary>
        /// LastSync is a non-nullable DateTime, so "never synced" cannot be stored as null.
        /// </summary>
        string ServerResponse { get; set; }
        string ServerSignature { get; set; }
        DateTime LastSync { get; set; }

        /// <summary>
        /// OfferTreeFk is the stored key; OfferTree and SetOfferTree read and replace the linked
        /// tree, both asynchronously.
        /// </summary>
        Task<IOfferTreeModel> OfferTree();
        Task SetOfferTree(IOfferTreeModel model);
        /// <summary>
        /// Populate takes no input and returns a bare Task, so its result appears through this
        /// offer's state rather than through a return value.
        /// </summary>
        Task Populate();
    }

    /// <summary>
    /// Representa a Estrutura de Ofertas
    /// </summary>
    public interface IOfferTreeModel : IModel, IModelBase
    {
        int ServerId { get; set; }
        /// <summary>
        /// CreatedAt, OfferStartAt and OfferEndAt are longs rather than DateTime, so callers
        /// convert them before any date comparison.
        /// </summary>
        long CreatedAt { get; set; }
        long OfferStartAt { get; set; }
        long OfferEndAt { get; set; }
        string OfferName { get; set; }
        string LevelSchemaName { get; set; }
        int OfferedContextId { get; set; }
        bool AllowFullDownload { get; set; }

        int CredentialLevelFk { get; set; }

        Task<List<IContextModel>> Contexts();
        /// <summary>
        /// Contexts can be added or removed one at a time or as a list; each change is a Task to
        /// await.
        /// </summary>
        Task AddContext(IContextModel model);
        Task AddContext(List<IContextModel> models);
        Task RemoveContext(IContextModel model);
        Task RemoveContext(List<IContextModel> models);

        Task Populate();
    }


    public interface IPublisherModel : IModel, IModelBase
    {
        int LabelId { get; set; }
        int ProviderId { get; set; }
        string Name { get; set; }
        string Cnpj { get; set; }
        string Website { get; set; }
        string Slug { get; set; }
        int SystemId { get; set; }
        bool Active { get; set; }
        DateTime Created { get; set; }
        DateTime LastUpdated { get; set; }
    }

    public interface ILabelModel : IModel, IModelBase
    {
        string Name { get; set; }
        int PageQuota { get; set; }
        bool Printable { get; set; }
        int ProviderId { get; set; }
        int PublisherId { get; set; }
        string Slug { get; set; }
        int EditionFk { get; set; }
    }

    public interface IEditionModel : IModel, IModelBase, IThumbModel
    {
        /// <summary>
        /// EditionId is marked obsolete, as are Author, BaseUri and Analytics further down.
        /// </summary>
        [Obsolete] int EditionId { get; set; }
        int Position { get; set; }
        bool VisibleInStore { get; set; }
        bool VisibleInPublic { get; set; }
        bool VisibleInPrivate { get; set; }
        int LocalPosition { get; set; }
        int EstructureId { get; set; }
        string Title { get; set; }
        string ContentUrl { get; set; }
        int PublisherId { get; set; }
        string Provider { get; set; }
        int ProviderId { get; set; }
        /// <summary>
        /// Version here is a string, unlike IPageModel, where Version is a System.Version with no
        /// setter.
        /// </summary>
        string Version { get; set; }
        int TotalPages { get; set; }
        ServerType ServerType { get; set; }
        string Isbn { get; set; }
        string Uid { get; set; }
        string Sku { get; set; }
        bool DrmProtected { get; set; }
        [Obsolete("Usar Authors")]
        string Author { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastStructureSync { get; set; }
        DateTime Created { get; set; }
        DateTime Published { get; set; }
        DateTime DownloadDate { get; set; }
        string AvailableSinceString { get; set; }
        string PublishedString { get; set; }
        ContentType ContentType { get; set; }
        PublicationOrientation Orientation { get; set; }
        PublicationSectionDistribution PortraitDistribution { get; set; }
        PublicationSectionDistribution LandscapeDistribution { get; set; }
        InterfaceOrientation Navigation { get; set; }
        [Obsolete]
        string BaseUri { get; set; }
        string BasePackUri { get; set; }
        string BaseThumbUri { get; set; }
        string BaseEpubUri { get; set; }
        string BaseSearchUri { get; set; }
        [Obsolete]
        string Analytics { get; set; }
        string Token { get; set; }
        bool Active { get; set; }
        string CryptoSearchUrl { get; set; }
        string DirectContentUrl { get; set; }
        string SearchUrl { get; set; }
        /// <summary>
        /// SearchFilePath has no setter, while SearchUrl and CryptoSearchUrl can be assigned.
        /// </summary>
        string SearchFilePath { get; }
        bool PublicAccess { get; set; }
        string ExternalLink { get; set; }
        string ImagesString { get; set; }
        string ProductId { get; set; }
        string RawServerData { get; set; }

        #region Download

        /// <summary>
        /// Download progress exists both as an awaited page count and as settable int and string
        /// fields; Downloading has no setter.
        /// </summary>
        Task<int> TotalDownloadedPages();
        Task<bool> IsDownloadFinished();
        EditionDownloadStatus DownloadStatus { get; set; }
        int DownloadProgress { get; set; }
        string DownloadProgressString { get; set; }
        bool Downloading { get; }

        double DownloadSpeed { get; set; }

        #endregion

        #region Reading History

        /// <summary>
        /// Reading-history entries can be added singly or as a list but removed only one at a time.
        /// </summary>
        Task<List<IEditionHistoryReading>> HistoriesReading();
        Task AddHistoriesReading(List<IEditionHistoryReading> models);
        Task AddHistoryReading(IEditionHistoryReading model);
        Task RemoveHistoryReading(IEditionHistoryReading model);

        #endregion

        #region Asset

        /// <summary>
        /// Assets follow the same add-one, add-many, remove-one pattern as reading history.
        /// </summary>
        Task<List<IAssetModel>> Assets();
        Task AddAssets(List<IAssetModel> models);
        Task AddAsset(IAssetModel model);
        Task RemoveAsset(IAssetModel model);

        #endregion

        #region Pages

        /// <summary>
        /// Pages, unlike assets, can also be removed as a list.
        /// </summary>
        Task<List<IPageModel>> Pages();
        Task AddPages(List<IPageModel> newPages);
        Task RemovePages(List<IPageModel> removePages);
        Task AddPage(IPageModel page);
        Task RemovePage(IPageModel page);
        /// <summary>
        /// Sections returns a list of page lists for the given orientation; the second overload
        /// works on a caller-supplied page list.
        /// </summary>
        Task<List<List<IPageModel>>> Sections(PublicationOrientation orientations);
        Task<List<List<IPageModel>>> Sections(PublicationOrientation orientations, List<IPageModel> pages);

        #endregion

        #region Levels
        /// <summary>
        /// Visualization and reading permissions are kept as two separate lists of credential
        /// levels, each with its own add and remove.
        /// </summary>
        Task<List<ICredentialLevelModel>> VisualizationPermission();
        Task<List<ICredentialLevelModel>> ReadingPermission();
        Task AddReadingPermission(ICredentialLevelModel userLevel);
        Task RemoveReadingPermission(ICredentialLevelModel userLevel);
        Task AddVisualizationPermission(ICredentialLevelModel userLevel);
        Task RemoveVisualizationPermission(ICredentialLevelModel userLevel);
        #endregion

        Task UpdateDownloadProgress();
        Task<List<IEditionSectionProgress>> SectionProgress();
        Task<List<IWatermarkModel>> Watermarks();
        Task AddWatermark(IWatermarkModel model);
        Task RemoveWatermark(IWatermarkModel model);
        /// <summary>
        /// ActiveWatermark returns one watermark model, while Watermarks returns the full list.
        /// </summary>
        Task<IWatermarkModel> ActiveWatermark();
    }

    /// <summary>
    /// Opções de configuração para o leitor de ePub(Fonte, Tamanho da fonte, cor do leitor)
    /// </summary>
    public interface IEpubSettingsModel : IModelBase
    {
        int FontLevel { get; set; }
        string ReadingOrientation { get; set; }
        string FontFamily { get; set; }
        EpubColorStyle ColorStyle { get; set; }
        /// <summary>
        /// ActiveHighlightColor is an int, while GetHexForHighlightColor returns a string and
        /// GetClassForHighlightColor takes a hex string as input.
        /// </summary>
        int ActiveHighlightColor { get; set; }

        /// <summary>
        /// Each Get method returns a string synchronously; Update is the only member here that
        /// returns a Task.
        /// </summary>
        string GetScriptForFontLevel();
        string GetScriptForColorStyle();
        string GetScriptForFontFamily();
        string GetBackgroundColorForColorStyle();
        string GetFontColorForColorStyle();
        string GetHexForHighlightColor();
        string GetScriptForHighlightColor();
        string GetClassForHighlightColor(string hex);
        Task Update();
    }

    /// <summary>
    /// Guarda o Progresso de Leitura das paginas do utilizador
    /// </summary>
    public interface IEditionHistoryReading : IModel, IModelBase
    {
        int ServerId { get; set; }
        int EditionFk { get; set; }
        Task<IEditionModel> Edition();
        int CredentialLevelFk { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();
        /// <summary>
        /// PageIndex is an int and PageContentProgress a float; LastUpdate and LastSync are
        /// separate non-nullable dates.
        /// </summary>
        int PageIndex { get; set; }
        float PageContentProgress { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastSync { get; set; }
    }

    /// <summary>
    /// Interface de Suporte para Models que Suportam Sincronização com o servidor
    /// </summary>
    public interface ISyncModel : IModel, IModelBase
    {
        int ServerId { get; set; }
        int CredentialLevelFk { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();
        DateTime CreatedAt { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastSync { get; set; }
        bool Deleted { get; set; }

        /// <summary>
        /// RegisterSync and RegisterUpdate are synchronous, while SyncNow is awaited and returns a
        /// bool.
        /// </summary>
        void RegisterSync();
        void RegisterUpdate();
        Task<bool> SyncNow();

    }

    public interface IRatingModel : IModel, IModelBase
    {
        int ServerId { get; set; }
        /// <summary>
        /// One integer count per star level, with RatingValue itself held as a string.
        /// </summary>
        int OneStarQty { get; set; }
        int TwoStarQty { get; set; }
        int ThreeStarQty { get; set; }
        int FourStarQty { get; set; }
        int FiveStarQty { get; set; }
        string RatingValue { get; set; }
        bool IsPublic { get; set; }
        DateTime Created { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastSync { get; set; }
        /// <summary>
        /// Both an EditionIsbn string and an EditionFk key identify the edition.
        /// </summary>
        string EditionIsbn { get; set; }
        int CredentialLevelFk { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();

        int EditionFk { get; set; }
        Task<IEditionModel> Edition();
    }

    /// <summary>
    /// Re-listing IModel and IModelBase after ISyncModel adds nothing in C#, since ISyncModel
    /// already extends both.
    /// </summary>
    public interface IFavoritePageModel : ISyncModel, IModel, IModelBase
    {
        int EditionFK { get; set; }
        string EditionUid { get; set; }
        Task<IEditionModel> Edition();
        int PageSetId { get; set; }
        PublicationOrientation Orientation { get; set; }
        Task<IPageModel> Page();
        /// <summary>
        /// Syncronized is its own bool, next to the LastSync date inherited from ISyncModel.
        /// </summary>
        bool Syncronized { get; set; }
    }

    public interface IHighlightBaseModel : ISyncModel, IModel, IModelBase
    {
        string Color { get; set; }
        string UserContent { get; set; }
        string ReferenceContent { get; set; }
        /// <summary>
        /// StartPosition and EndPosition are strings, not numbers.
        /// </summary>
        string StartPosition { get; set; }
        string EndPosition { get; set; }
        bool EditMode { get; set; }
        DateTime Created { get; set; }

        int EditionFk { get; set; }
        string ContentUid { get; set; }
        Task<IEditionModel> Edition();
    }

    public interface IHighlightPdfModel : IHighlightBaseModel, ISyncModel, IModel, IModelBase
    {
        /// <summary>
        /// A PDF highlight is located by page set and orientation.
        /// </summary>
        int PageSet { get; set; }
        PublicationOrientation Orientation { get; set; }
    }

    public interface IHighlightEpubModel : IHighlightBaseModel, ISyncModel, IModel, IModelBase
    {
        /// <summary>
        /// An ePub highlight is located by HTML id, chapter index and a single-precision position.
        /// </summary>
        String HtmlId { get; set; }
        int ChapterIndex { get; set; }
        Single Position { get; set; }
        String GetScriptForHighlightUpdated();
        String GetScriptForHighlightDeleted();
    }

    public interface IRichAnnotationModel : ISyncModel, IModel, IModelBase
    {
        int EditionFK { get; set; }
        int Version { get; set; }
        string ContentUid { get; set; }
        Task<IEditionModel> Edition();
        int PageSetId { get; set; }
        PublicationOrientation Orientation { get; set; }
        /// <summary>
        /// SvgContent is marked obsolete; Content is the unmarked string for annotation data.
        /// </summary>
        [Obsolete] string SvgContent { get; set; }
        string Content { get; set; }
        int StageWidth { get; set; }
        int StageHeight { get; set; }
        bool Visible { get; set; }
        bool EditMode { get; set; }

        Task<IPageModel> Page();
    }

    public interface IUserPersonalizedListModel : IModel, IModelBase
    {
        int ServerId { get; set; }
        string Name { get; set; }
        int UserId { get; set; }
        DateTime Created { get; set; }
        DateTime LastUpdate { get; set; }
        DateTime LastSync { get; set; }
        /// <summary>
        /// Deleted is a plain flag, as in ISyncModel, though this interface does not extend it.
        /// </summary>
        bool Deleted { get; set; }
        int CredentialLevelFk { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();
    }


    public interface IInstitutionModel : IModel, IModelBase
    {
        bool B2C { get; set; }
        string Locale { get; set; }
        string LogoUrl { get; set; }
        string Name { get; set; }
        string Subdomain { get; set; }
        int SystemId { get; set; }
    }

    public interface IPublishModel : IModel, IModelBase
    {
        /// <summary>
        /// Url, Parameters and Method describe a request; Parameters is one string, not a list.
        /// </summary>
        string Url { get; set; }
        string Parameters { get; set; }
        DownloadMethod Method { get; set; }
        string Group { get; set; }
        string Created { get; set; }   // guardar data como string
        string LastUpdate { get; set; }
        string LastSync { get; set; }
    }

    public interface IWatermarkModel : IModel, IModelBase
    {
        int EditionFK { get; set; }
        int CredentialLevelFK { get; set; }
        Task<ICredentialLevelModel> CredentialLevel();
        Task<IEditionModel> Edition();
        /// <summary>
        /// Portrait and landscape watermarks are stored as separate strings.
        /// </summary>
        string ContentUrlWithWatermark { get; set; }
        string WatermarkPortrait { get; set; }
        string WatermarkLandscape { get; set; }
    }

    public interface IPurchaseTicketModel : ISyncModel, IModel, IModelBase
    {
        String ProductId { get; set; }
        String ProviderId { get; set; }
        String Data { get; set; }
        String Passphrase { get; set; }
        PaymentType Type { get; set; }
        /// <summary>
        /// Validation, Purchase and Expiration are non-nullable dates.
        /// </summary>
        DateTime Validation { get; set; }
        DateTime Purchase { get; set; }
        DateTime Expiration { get; set; }
        /// <summary>
        /// Passphrase is a stored string, and ComputePassphrase produces one synchronously.
        /// </summary>
        String ComputePassphrase();
    }

    /// <summary>
    /// T must have a public parameterless constructor; being IDisposable, a query belongs in a
    /// using block.
    /// </summary>
    public interface IQuery<T> : IDisposable, IEnumerable<T>
        where T : new()
    {
        /// <summary>
        /// Each builder method returns an IQuery&lt;T&gt;, so calls chain; Count and AsList are the
        /// awaited calls that produce results.
        /// </summary>
        IQuery<T> OrderBy<R>(Expression<Func<T, R>> orderExpr);
        IQuery<T> OrderByDescending<R>(Expression<Func<T, R>> orderExpr);
        IQuery<T> Where(Expression<Func<T, bool>> expression);
        IQuery<T> Take(int count);
        Task<int> Count();
        Task<List<T>> AsList();
    }

}
