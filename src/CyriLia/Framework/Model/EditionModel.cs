using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Extensions.Sqlite.Attributes;
using CyriLia.Framework.iOS.Linked.Model;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Watermark;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using MvvmCross;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CyriLia.Framework.Model
{
    /// <summary>
    /// Registered in the IoC container as the IEditionModel implementation, so code that asks for
    /// the interface receives this type.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IEditionModel))]
    public class EditionModel : Repository.Model, IEditionModel
    {
        #region Static Atributes

        /// <summary>
        /// Merge levels used by the MergeLevel attributes: basic catalogue data is level 0, and
        /// reading structure and server addresses are level 1.
        /// </summary>
        public const int BasicInformationLevel = 0;
        public const int StructureInformationLevel = 1;
        static IRDPFileSystem _fileSystem = null;
        static ICacheFileNameBuilder cacheBuilder = null; 
        static IDeviceInfo deviceInfo = null;
        #endregion


        #region Property Descriptions
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey]
        [MergeIgnore]
	    [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the edition identifier.
        /// </summary>
        /// <value>The edition identifier.</value>
        [Obsolete]
        public int EditionId { get; set; }
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.EditionModel"/> visible in store.
        /// </summary>
        /// <value><c>true</c> if visible in store; otherwise, <c>false</c>.</value>
        [MergeIgnore]
        public bool VisibleInStore { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.EditionModel"/> visible in spublic.
        /// </summary>
        /// <value><c>true</c> if visible in spublic; otherwise, <c>false</c>.</value>
	    [MergeIgnore]

        public bool VisibleInPublic { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.EditionModel"/> visible in sprivate.
        /// </summary>
        /// <value><c>true</c> if visible in sprivate; otherwise, <c>false</c>.</value>
	    [MergeIgnore]
        public bool VisibleInPrivate { get; set; }
        /// <summary>
        /// Gets or sets the local position.
        /// </summary>
        /// <value>The local position.</value>
        public int LocalPosition { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.EditionModel"/> public access.
        /// </summary>
        /// <value><c>true</c> if public access; otherwise, <c>false</c>.</value>
        public bool PublicAccess { get; set; }
        /// <summary>
        /// Gets or sets the estructure identifier.
        /// </summary>
        /// <value>The estructure identifier.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public int EstructureId { get; set; }
        /// <summary>
        /// Gets or sets the publisher I.
        /// </summary>
        /// <value>The publisher I.</value>
        [MergeIgnore]
        public int PublisherId { get; set; }
        /// <summary>
        /// Gets or sets the content UR.
        /// </summary>
        /// <value>The content UR.</value>
        [MergeIgnore]
        public string CryptoContentUrl { get; set; }
        /// <summary>
        /// Gets or sets the content UR.
        /// </summary>
        /// <value>The content UR.</value>
        [Ignore]
        public string ContentUrl {
            // The same pattern holds for every plain/Crypto pair below: the plain property is not
            // stored by SQLite-net, and reads and writes go through GetCryptValue/SetCryptValue.
            get {
                // The string must match the name of the stored Crypto* property. Renaming that
                // property without updating the string breaks the lookup. The plain value carries
                // [Ignore], so only the Crypto* column is persisted.
                return GetCryptValue("CryptoContentUrl");
            }
            set {
                SetCryptValue("CryptoContentUrl", value);
            }
        }
        /// <summary>
        /// Gets or sets the provider I.
        /// </summary>
        /// <value>The provider I.</value>
        public int ProviderId { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the provider.
        /// </summary>
        /// <value>The provider.</value>
        public string Provider { get; set; }
        /// <summary>
        /// Gets or sets the total pages.
        /// </summary>
        /// <value>The total pages.</value>
        public int TotalPages { get; set; }
        /// <summary>
        /// Gets or sets the type of the server.
        /// </summary>
        /// <value>The type of the server.</value>
        [MergeIgnore]
        public ServerType ServerType { get; set; }
        /// <summary>
        /// Gets or sets the isbn.
        /// </summary>
        /// <value>The isbn.</value>
        public string Isbn { get; set; }
        /// <summary>
        /// Gets or sets the sku.
        /// </summary>
        /// <value>The sku.</value>
        public string Sku { get; set; }
        /// <summary>
        /// Gets or sets the document identifier.
        /// </summary>
        /// <value>The document identifier.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public string Uid { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.IEditionModel"/> active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyriLia.Framework.Model.EditionModel"/> drm protected.
        /// </summary>
        /// <value><c>true</c> if drm protected; otherwise, <c>false</c>.</value>
        public bool DrmProtected { get; set; }
        /// <summary>
        /// Gets or sets the preview.
        /// </summary>
        /// <value>The preview.</value>
        [MergeIgnore]
        public string CryptoPreview { get; set; }
        /// <summary>
        /// Gets or sets the preview.
        /// </summary>
        /// <value>The preview.</value>
        [Ignore]
        public string Preview {
            get {
                return GetCryptValue("CryptoPreview");
            }
            set {
                SetCryptValue("CryptoPreview", value);
            }
        }

        /// <summary>
        /// Gets or sets the thumb UR.
        /// </summary>
        /// <value>The thumb UR.</value>
        [MergeIgnore]
        public string CryptoThumb { get; set; }
        /// <summary>
        /// Gets or sets the thumb UR.
        /// </summary>
        /// <value>The thumb UR.</value>
        [Ignore]
        public string ThumbUri {
            get {
                return GetCryptValue("CryptoThumb");
            }
            set {
                SetCryptValue("CryptoThumb", value);
            }
        }

        /// <summary>
        /// Gets or sets the thumb local.
        /// </summary>
        /// <value>The thumb local.</value>
        [Ignore]
        public string ThumbLocal { get; set; }
        /// <summary>
        /// Gets or sets the thumb UR for html.
        /// </summary>
        /// <value>The thumb UR for html.</value>
        [Ignore]
        public string ThumbUriForHtml { get; set; }
        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        /// <value>The author.</value>
        public string Author { get; set; }
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>The last update.</value>
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// Gets or sets the last sync.
        /// </summary>
        /// <value>The last sync.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public DateTime LastStructureSync { get; set; }
        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        public DateTime Created { get; set; }
        /// <summary>
        /// Gets or sets the published.
        /// </summary>
        /// <value>The published.</value>
        public DateTime Published { get; set; }
        /// <summary>
        /// Gets or sets the available since.
        /// </summary>
        /// <value>The available since.</value>
        public DateTime AvailableSince { get; set; }
        /// <summary>
        /// Gets or sets the available since string.
        /// </summary>
        /// <value>The available since string.</value>
        public string AvailableSinceString { get; set; }
        /// <summary>
        /// Gets or sets the downloaded date.
        /// </summary>
        /// <value>The downloaded date.</value>
        [MergeIgnore]
        public DateTime DownloadDate { get; set; }
        /// <summary>
        /// Gets or sets the published string.
        /// </summary>
        /// <value>The published string.</value>
        public string PublishedString { get; set; }
        /// <summary>
        /// Gets or sets the publication year.
        /// </summary>
        /// <value>The publication year.</value>
        public int PublicationYear { get; set; }
        /// <summary>
        /// Gets or sets the image string.
        /// </summary>
        /// <value>The image string.</value>
        public string ImagesString { get; set; }
        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        /// <value>The product identifier.</value>
        public string ProductId { get; set; }
        /// <summary>
        /// Gets or sets the raw server data.
        /// </summary>
        /// <value>The raw server data.</value>
        [MergeLevel(Level = BasicInformationLevel)]
        public string RawServerData { get; set; }
        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public PublicationOrientation Orientation { get; set; }
        /// <summary>
        /// Gets or sets the portrait distribution.
        /// </summary>
        /// <value>The portrait distribution.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public PublicationSectionDistribution PortraitDistribution { get; set; }
        /// <summary>
        /// Gets or sets the landscape distribution.
        /// </summary>
        /// <value>The landscape distribution.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public PublicationSectionDistribution LandscapeDistribution { get; set; }
        /// <summary>
        /// Gets or sets the navigation.
        /// </summary>
        /// <value>The navigation.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public InterfaceOrientation Navigation { get; set; }


        /// <summary>
        /// Gets or sets the base URI.
        /// </summary>
        /// <value>The base URI.</value>
        [MergeIgnore]
        public string CryptoBaseUri { get; set; }
        /// <summary>
        /// Gets or sets the base URI.
        /// </summary>
        /// <value>The base URI.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string BaseUri {
            get {
                return GetCryptValue("CryptoBaseUri");
            }
            set {
                SetCryptValue("CryptoBaseUri", value);
            }
        }

        /// <summary>
        /// Gets or sets the base package URI.
        /// </summary>
        /// <value>The base package URI.</value>
        [MergeIgnore]
        public string CryptoBasePackUri { get; set; }
        /// <summary>
        /// Gets or sets the base package URI.
        /// </summary>
        /// <value>The base package URI.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string BasePackUri {
            get {
                return GetCryptValue("CryptoBasePackUri");
            }
            set {
                SetCryptValue("CryptoBasePackUri", value);
            }
        }

        /// <summary>
        /// Gets or sets the base thum URI.
        /// </summary>
        /// <value>The base thum URI.</value>
        [MergeIgnore]
        public string CryptoBaseThumbUri { get; set; }
        /// <summary>
        /// Gets or sets the base thum URI.
        /// </summary>
        /// <value>The base thum URI.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string BaseThumbUri {
            get {
                return GetCryptValue("CryptoBaseThumbUri");
            }
            set {
                SetCryptValue("CryptoBaseThumbUri", value);
            }
        }

        /// <summary>
        /// Gets or sets the base search URI.
        /// </summary>
        /// <value>The base search URI.</value>
        [MergeIgnore]
        public string CryptoBaseSearchUri { get; set; }
        /// <summary>
        /// Gets or sets the base search URI.
        /// </summary>
        /// <value>The base search URI.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string BaseSearchUri {
            get {
                return GetCryptValue("CryptoBaseSearchUri");
            }
            set {
                SetCryptValue("CryptoBaseSearchUri", value);
            }
        }
        /// <summary>
        /// Gets or sets the base epub URI.
        /// </summary>
        /// <value>The base epub URI.</value>
        [MergeIgnore]
        public string CryptoBaseEpubUri { get; set; }
        /// <summary>
        /// Gets or sets the base epub URI.
        /// </summary>
        /// <value>The base epub URI.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string BaseEpubUri {
            get {
                return GetCryptValue("CryptoBaseEpubUri");
            }
            set {
                SetCryptValue("CryptoBaseEpubUri", value);
            }
        }
        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public ContentType ContentType { get; set; }

        /// <summary>
        /// Gets or sets the analytics.
        /// </summary>
        /// <value>The analytics.</value>
        [MergeIgnore]
        public string CryptoAnalytics { get; set; }
        /// <summary>
        /// Gets or sets the analytics.
        /// </summary>
        /// <value>The analytics.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        [JsonIgnore]
        public string Analytics {
            get {
                return GetCryptValue("CryptoAnalytics");
            }
            set {
                SetCryptValue("CryptoAnalytics", value);
            }
        }
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        [MergeIgnore]
        public string CryptoToken { get; set; }
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string Token {
            get {
                return GetCryptValue("CryptoToken");
            }
            set {
                SetCryptValue("CryptoToken", value);
            }
        }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the search url.
        /// </summary>
        /// <value>The search url.</value>
        [MergeIgnore]
        public string CryptoSearchUrl { get; set; }


        /// <summary>
        /// Gets or sets the direct content url.
        /// </summary>
        /// <value>The direct content url.</value>
        [MergeLevel(Level = StructureInformationLevel)]
        public string DirectContentUrl { get; set; }

        /// <summary>
        /// Gets or sets the search url.
        /// </summary>
        /// <value>The search url.</value>
        [Ignore]
        [MergeLevel(Level = StructureInformationLevel)]
        public string SearchUrl {
            get {
              return GetCryptValue("CryptoSearchUrl");
            }
            set {
              SetCryptValue("CryptoSearchUrl", value);
            }

        }

        /// <summary>
        /// Gets the search file path.
        /// </summary>
        /// <value>The search file path.</value>
        [Ignore]
        [MergeIgnore]
        public string SearchFilePath {
            // Returns null when there is no search URL. Otherwise the file name is taken from the
            // URL path, so a relative or malformed URL makes the Uri constructor throw.
            get {
                if (string.IsNullOrEmpty(SearchUrl))
                {
                    return null;
                }
                var uriName = System.IO.Path.GetFileName(new Uri(SearchUrl).LocalPath);
                if(String.IsNullOrEmpty(uriName))
                {
                    // A URL whose path ends without a file name still gets a fixed local file
                    // name.
                    uriName = "data.sqlite";
                }
                // Names longer than 50 characters are replaced by their MD5 hash. This keeps the
                // cache file name length bounded, while the same URL still maps to the same file.
                if (uriName?.Length > 50)
                {
                    uriName = MD5.Hash(uriName);
                }
                // The file sits in this edition's own directory, so editions with the same search
                // file name do not collide.
                return Path.Combine(DeviceInfo.GetEditionDir(Id), uriName);

            }
        }

        [Ignore]
        internal static IDeviceInfo DeviceInfo
        {
            get
            {
                // Resolved from the Mvx container on first use and shared by all instances.
                // Assigning a value replaces the shared instance for every edition.
                return deviceInfo ?? (deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>());
            }
            set
            {
                deviceInfo = value;
            }
        }

        [Ignore]
        [MergeIgnore]
        internal static IRDPFileSystem FileSystem
        {
            get {
                // Lazily resolved and shared across all editions, like DeviceInfo. The setter
                // replaces it for all of them.
                return _fileSystem ?? ( _fileSystem = Mvx.IoCProvider.Resolve<IRDPFileSystem>());
            }
            set {
                _fileSystem = value;
            }
        }


        [Ignore]
        [MergeIgnore]
        internal static ICacheFileNameBuilder CacheBuilder
        {
            get
            {
                // Same lazy, shared resolution as the other static services.
                return cacheBuilder ?? (cacheBuilder = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>());
            }
            set
            {
                cacheBuilder = value;
            }
        }

        public async Task<int> TotalDownloadedPages()
        {
            // Counts persisted page rows, not InternalPages. Pages added with AddPage but not yet
            // saved are not counted.
            return await Repository.Count<PageModel>(model => model.EditionFK == Id && model.DownloadStatus == EditionDownloadStatus.Downloaded).ConfigureAwait(false);

        }

        /// <summary>
        /// Stored in the database but excluded from merges, so a server refresh does not overwrite
        /// local download state.
        /// </summary>
        [MergeIgnore]
        public EditionDownloadStatus DownloadStatus { get; set; }


        [Ignore]
        [MergeIgnore]
        [SignatureIgnore]
        public string DownloadProgressString
        {
            get
            {
                return downloadProgressString;
            }
            set
            {
                // The setter always raises PropertyChanged, even when the value is unchanged. The
                // property is not stored (Ignore) and is excluded from signatures.
                downloadProgressString = value;
                OnPropertyChanged("DownloadProgressString");
            }
        }

        [Ignore]
        [MergeIgnore]
        [SignatureIgnore]
        public int DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                // Not persisted. Bound views are notified on every assignment, including repeated
                // values.
                downloadProgress = value;
                OnPropertyChanged("DownloadProgress");
            }
        }

        public string ExternalLink { get; set; }
   
        string downloadProgressString;
        int downloadProgress;
        public int LastProgressUpdated = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied by the null-conditional call, so a subscriber leaving
            // concurrently does not cause a null invocation.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public async Task UpdateDownloadProgress()
        {
         
            // Page-based content measures progress from page rows in the database. Every other
            // content type is all-or-nothing, asking the epub service whether it is downloaded.
            if (ContentType == ContentType.Ixvelio || ContentType == ContentType.Undefined)
            {
                var totalDown = await TotalDownloadedPages().ConfigureAwait(false);
                var totalPages = await TotalPagesLocal().ConfigureAwait(false);
                if (totalDown > 0 && totalPages != 0)
                {
                    // Integer percentage, truncated. For example, 37 downloaded of 120 pages gives
                    // 3700 / 120 = 30, shown as "30%". The totalPages != 0 check prevents division
                    // by zero.
                    downloadProgress = totalDown * 100 / totalPages;
                    DownloadProgress = downloadProgress;
                    DownloadProgressString = downloadProgress + "%";
                }
                else
                    downloadProgress = 0;
            }
            else
            {

                var epubService = Mvx.IoCProvider.Resolve<IEpubService>();
                if (await epubService.IsDownloaded(this))
                {
                    DownloadProgress = 100;
                    // The setter has already stored the value in the backing field, so this yields
                    // "100%" (or "0%" below).
                    DownloadProgressString = downloadProgress + "%";
                }
                else
                {
                    DownloadProgress = 0;
                    DownloadProgressString = downloadProgress + "%";
                }
            }
        }

        int lastTotalPages;
        public async Task<int> TotalPagesLocal()
        {
            // Counts every page row of this edition, regardless of download status. The result is
            // also kept in lastTotalPages.
            lastTotalPages = await this.Repository.Count<PageModel>(model => model.EditionFK == Id);
            return lastTotalPages;
        }

        public Task<List<IEditionSectionProgress>> SectionProgress()
        {
            // Runs on the thread pool. Sections are processed one at a time, so the result keeps
            // section order.
            return Task.Run(async () => {

                var orientation = PublicationOrientation.Portrait;
                // Only LANDSCAPE selects landscape sections. PORTRAIT, BOTH and any other value
                // fall back to portrait.
                if (this.Orientation == PublicationOrientation.Landscape)
                    orientation = PublicationOrientation.Landscape;

                var sections = await Sections(orientation).ConfigureAwait(false);
                List<IEditionSectionProgress> result = new List<IEditionSectionProgress>();
                foreach (var section in sections)
                {
                    EditionSectionProgress progress = new EditionSectionProgress();
                    await progress.Process(section).ConfigureAwait(false);
                    result.Add(progress);
                }
                return result;
            });
        }

        public async Task<bool> IsDownloadFinished()
        {
            var total = await Repository.Count<PageModel>(model => model.EditionFK == Id && model.DownloadStatus != EditionDownloadStatus.Downloaded);
            return total == 0;
        }

        DateTime lastCheckTotalPages;
        DateTime lastCheckDownloadStatus;
        bool lastDownloadingStatus;


        [Ignore]
        [MergeIgnore]
        [SignatureIgnore]
        [JsonProperty(PropertyName = "downloading")]
        public bool Downloading
        {
            get {
                var dif = (DateTime.Now - lastCheckDownloadStatus).TotalSeconds;
                return lastDownloadingStatus;
            }
        }

        [Ignore]
        [MergeIgnore]
        [SignatureIgnore]
        public double DownloadSpeed { get; set; }


        /// <summary>
        /// Removes every entry whose Id equals the model's Id, even distinct instances. Deletes
        /// happen in one transaction before the in-memory list is touched, so if the transaction
        /// throws, the list is left as it was.
        /// </summary>
        async Task RemoveFromListAndDataBase<T>(List<T> list, T model) where T: IModel
        {
            // The model must be non-null. Callers cast with "as", so a model of another concrete
            // type arrives as null and fails here.
            var removeList = list.Where(m => m.Id == model.Id).ToList();
            await this.Repository.InTransaction(transactionId =>
            {
                foreach (var obj in removeList)
                {
                    obj.Delete(transactionId);
                }
            }).ConfigureAwait(false);
            removeList.ForEach(m => list.Remove(m));
        }


        #endregion

        #region Children Fixation Methods


    
        /// <summary>
        /// JsonIgnore keeps the children out of serialized editions. The cascade flags make
        /// inserting or deleting the edition with its children do the same to these readings.
        /// </summary>
        [JsonIgnore]
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<EditionHistoryReading> InternalHistoryReadings { get; set; }

        /// <summary>
        /// Unlike assets and pages, history readings are not loaded from the database here. A
        /// missing list is replaced by an empty one.
        /// </summary>
        async Task<List<EditionHistoryReading>> GetOrCreateEditionHistoryReading()
        {
            return await Task.Run(() =>
            {
                var list = this.InternalHistoryReadings;
                if (list == null)
                {
                    this.InternalHistoryReadings = new List<EditionHistoryReading>();
                    list = this.InternalHistoryReadings;
                }
                return list;
            });
        }

        public async Task<List<IEditionHistoryReading>> HistoriesReading()
        {
            var list = await GetOrCreateEditionHistoryReading();
            return new List<IEditionHistoryReading>(list);
        }

        public async Task AddHistoriesReading(List<IEditionHistoryReading> models)
        {
            foreach (var obj in models)
            {
                await AddHistoryReading(obj).ConfigureAwait(false);
            }
        }

        public async Task AddHistoryReading(IEditionHistoryReading model)
        {
            var list = await GetOrCreateEditionHistoryReading();
            // Only the in-memory list changes. The reading is written by the CascadeInsert
            // relation when the edition is inserted with its children. Another
            // IEditionHistoryReading implementation is added as null.
            list.Add(model as EditionHistoryReading);
        }

        public async Task RemoveHistoryReading(IEditionHistoryReading model)
        {
            var list = await GetOrCreateEditionHistoryReading();
            await RemoveFromListAndDataBase(list, model as EditionHistoryReading).ConfigureAwait(false);
        }


   
        [JsonIgnore]
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<AssetModel> InternalAssets { get; set; }

        /// <summary>
        /// Loaded from the child reference on first access and then cached. Later database changes
        /// are not seen until InternalAssets is reset to null.
        /// </summary>
        async Task<List<AssetModel>> GetOrCreateListAssets()
        {
            if (InternalAssets == null)
            {
                var list = await GetChildrenReference("InternalAssets", new List<AssetModel>()).ConfigureAwait(false);
                InternalAssets = list;
            }
            return InternalAssets;
        }

        /// <summary>
        /// Returns a copy of the cached list, so callers cannot change the edition's assets through
        /// it.
        /// </summary>
        public async Task<List<IAssetModel>> Assets()
        {
            var list = await GetOrCreateListAssets();
            return new List<IAssetModel>(list);
        }

        public async Task AddAssets(List<IAssetModel> models)
        {
            foreach (var obj in models)
            {
                await AddAsset(obj).ConfigureAwait(false);
            }
        }

        public async Task AddAsset(IAssetModel model)
        {
            var list = await GetOrCreateListAssets();
            // Only the in-memory list changes; the asset is persisted through the cascade insert.
            // A non-AssetModel argument is added as null.
            list.Add(model as AssetModel);
        }

        public async Task RemoveAsset(IAssetModel model)
        {
            var list = await GetOrCreateListAssets();
            await RemoveFromListAndDataBase(list, model as AssetModel).ConfigureAwait(false);
        }
       
        /// <summary>
        /// Same cascade rules as assets. Deleting the edition with children also deletes its page
        /// rows.
        /// </summary>
        [JsonIgnore]
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<PageModel> InternalPages { get; set; }

        async Task<List<PageModel>> GetOrCreateListPages()
        {
            if (InternalPages == null)
            {
                var list = await GetChildrenReference("InternalPages", new List<PageModel>()).ConfigureAwait(false);
                InternalPages = list;
            }
            return InternalPages;
        }

        /// <summary>
        /// Returns a copy, so adding to or removing from the result does not change the edition's
        /// pages.
        /// </summary>
        public async Task<List<IPageModel>> Pages()
        {
            var list = await GetOrCreateListPages().ConfigureAwait(false);
			return new List<IPageModel> (list);
        }


        public async Task AddPages(List<IPageModel> newPages)
        {
            foreach (var page in newPages)
            {
                await AddPage(page).ConfigureAwait(false);
            }
        }

        public async Task RemovePages(List<IPageModel> removePages)
        {
			foreach (var page in removePages) {
				await RemovePage (page).ConfigureAwait (false);
			}	
        }

        public async Task AddPage(IPageModel page)
        {
            var list = await GetOrCreateListPages().ConfigureAwait(false);
            // Only the in-memory list changes, so TotalDownloadedPages and TotalPagesLocal do not
            // see the page until it is saved. A non-PageModel argument is added as null.
            list.Add(page as PageModel);
        }

        public async Task RemovePage(IPageModel page)
        {
            var list = await GetOrCreateListPages();
            await RemoveFromListAndDataBase(list, page as PageModel).ConfigureAwait(false);
        }

        public Task<List<List<IPageModel>>> Sections(PublicationOrientation orientations)
        {
            return Sections(orientations, null);
        }

        public async Task<List<List<IPageModel>>> Sections(PublicationOrientation orientations, List<IPageModel> pages)
        {
            // With no page list given, the edition's own pages are used, loaded through the child
            // reference on first access.
            if (pages == null)
            {
                var listPages = await GetOrCreateListPages().ConfigureAwait(false);
                pages = new List<IPageModel>(listPages);
            }
            List<List<IPageModel>> result = new List<List<IPageModel>>();
            List<IPageModel> list = null;
            string lastBookmark = null;
			// Pages are grouped in list order, so callers must pass them already ordered. A
			// section whose pages are not adjacent produces separate groups. Pages whose
			// Orientation differs are skipped unless BOTH is requested.
			foreach (var page in pages) {
				if (orientations != PublicationOrientation.PortraitAndLandscape && page.Orientation != orientations) {
					continue;
				}
                // Precondition: Bookmark must be non-null, otherwise Equals throws. The first page
                // always opens a group.
                if (!page.Bookmark.Equals(lastBookmark)) {
                    list = new List<IPageModel>(){page};
                    result.Add(list);
                    lastBookmark = page.Bookmark;
                } else {
                    list.Add(page);
                }
			}
            return result;
        }

        /// <summary>
        /// Iterates a copy so entries can be removed from the original list during the loop.
        /// Invalid entries are removed from both the database and the list. The same list instance
        /// is returned, and null input returns null.
        /// </summary>
        List<T> FilterList<T>(List<T> list) where T : class, Repository.IModel, new()
        {
            if (list == null)
            {
                return null;
            }
            List<T> tempList = new List<T>(list);
            tempList.ForEach(obj =>
            {
                if (!obj.IsValid())
                {
                    this.Repository.Delete<T>(obj);
                    list.Remove(obj);
                }
            });
            return list;
        }

    
        /// <summary>
        /// Gets or sets the visualization permission.
        /// </summary>
        /// <value>The visualization permission.</value>
        [MergeIgnore]
        [ManyToMany(typeof(UserVisualizationPermissionModel))]
        public List<CredentialLevelModel> InternalVisualizationPermission { get; set; }

        async Task<List<CredentialLevelModel>> GetOrCreateListVisualizationPermission()
        {
            if (InternalVisualizationPermission == null)
            {
                List<CredentialLevelModel> defaultList = new List<CredentialLevelModel>();
                var list = await GetChildrenReference("InternalVisualizationPermission", defaultList).ConfigureAwait(false);
                InternalVisualizationPermission = list;
            }
            return InternalVisualizationPermission;
        }

        /// <summary>
        /// Gets or sets the reading permission.
        /// </summary>
        /// <value>The reading permission.</value>
        [MergeIgnore]
        [ManyToMany(typeof(UserReadingPermissionModel))]
        public List<CredentialLevelModel> InternalReadingPermission { get; set; }

        async Task<List<CredentialLevelModel>> GetOrCreateListReadingPermission()
        {
            if (InternalReadingPermission == null)
            {
                List<CredentialLevelModel> defaultList = new List<CredentialLevelModel>();
                var list = await GetChildrenReference("InternalReadingPermission", defaultList).ConfigureAwait(false);
                InternalReadingPermission = list;
            }
            return InternalReadingPermission;
        }

        #endregion

        #region Children manipulate methods

        /// <summary>
        /// Visualizations the permission.
        /// </summary>
        /// <returns>The permission.</returns>
        public async Task<List<ICredentialLevelModel>> VisualizationPermission()
        {
            var list = await GetOrCreateListVisualizationPermission();
            return new List<ICredentialLevelModel>(list);
        }

        /// <summary>
        /// Gets the reading permission.
        /// </summary>
        /// <returns>The reading permission.</returns>
        public async Task<List<ICredentialLevelModel>> ReadingPermission()
        {
            var list = await GetOrCreateListReadingPermission();
            return new List<ICredentialLevelModel>(list);
        }

        public async Task AddReadingPermission(ICredentialLevelModel userLevel)
        {
            // The join-table row is checked first, so adding the same level twice creates no
            // duplicate row. A duplicate call returns without touching the cached list.
            var existPermission = await Repository.QueryFirst<UserReadingPermissionModel>(model => model.EditionId == this.Id && model.UserLevelId == userLevel.Id).ConfigureAwait(false);
            if (existPermission != null)
            {
                return;
            }
            var readingPermission = new UserReadingPermissionModel()
            {
                EditionId = this.Id,
                UserLevelId = userLevel.Id
            };
            await readingPermission.Insert().ConfigureAwait(false);

            var list = await GetOrCreateListReadingPermission().ConfigureAwait(false);
            // The cached list is loaded after the insert, so it may already contain the new level.
            // This check keeps it from appearing twice.
            if (list.All(model => model.Id != userLevel.Id))
            {
                list.Add(userLevel as CredentialLevelModel);
            }
        }

        public async Task RemoveReadingPermission(ICredentialLevelModel userLevel)
        {
            // Dropping the cache makes the next ReadingPermission call reload from the join table
            // after the rows are deleted.
            InternalReadingPermission = null;
            var result = await (await Repository.Query<UserReadingPermissionModel>(perm => perm.EditionId == this.Id && perm.UserLevelId == userLevel.Id)).AsList().ConfigureAwait(false);    
            // All matching join rows for this edition and level are deleted in one transaction.
            await Repository.InTransaction(transactionId => 
            {
                
                foreach (var obj in result)
                {
                    obj.Delete(transactionId);
                }
            }).ConfigureAwait(false);
        }


        public async Task AddVisualizationPermission(ICredentialLevelModel userLevel)
        {
            // Same duplicate guard as for reading permissions, but this join table uses the
            // EditionFk/UserLevelFk columns.
            var existPermission = await Repository.QueryFirst<UserVisualizationPermissionModel>(model => model.EditionFk == this.Id && model.UserLevelFk == userLevel.Id).ConfigureAwait(false);
            if (existPermission != null)
            {
                return;
            }
            var visualizationPermission = new UserVisualizationPermissionModel()
            {
                EditionFk = this.Id,
                UserLevelFk = userLevel.Id
            };
            await visualizationPermission.Insert().ConfigureAwait(false);
            var list = await GetOrCreateListVisualizationPermission().ConfigureAwait(false);
            if (list.All(model => model.Id != userLevel.Id))
            {
                list.Add(userLevel as CredentialLevelModel);
            }
        }

        public async Task RemoveVisualizationPermission(ICredentialLevelModel userLevel)
        {
            // Dropping the cache forces the next VisualizationPermission call to reload from the
            // database.
            InternalVisualizationPermission = null;
            var result = await this.Repository.Execute<UserVisualizationPermissionModel>(perm => perm.EditionFk == this.Id && perm.UserLevelFk == userLevel.Id).ConfigureAwait(false);
            await Repository.InTransaction(transactionId => 
            {
                foreach (var obj in result)
                {
                    obj.Delete(transactionId);
                }
            }).ConfigureAwait(false);
        }
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current
        /// <see cref="T:System.Object"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Identity is the Id alone. Two unsaved editions that both still have Id 0 compare
            // equal, and changing Id while the instance sits in a HashSet or dictionary key makes
            // it unfindable.
            if (obj == this)
            {
                return true;
            }
            return (obj as EditionModel)?.Id == this.Id;

        }

        /// <summary>
        /// Serves as a hash function for a <see cref="T:System.Object"/> object.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals: both use only Id.
            return this.Id.GetHashCode ();
        }


        #endregion


        #region Watermark
        /// <summary>
        /// Resolved when each instance is constructed, so every EditionModel needs an
        /// IWatermarkService registered in the Mvx container. That includes instances that
        /// SQLite-net or Json.NET create while loading rows or parsing JSON.
        /// </summary>
        IWatermarkService watermarkService = Mvx.IoCProvider.Resolve<IWatermarkService>();
        List<IWatermarkModel> memoryWatermarks = new List<IWatermarkModel>();
        public Task<List<IWatermarkModel>> Watermarks()
        {
            // When IgnoreAutoChildrenLoad is set, watermarks live only in memoryWatermarks and the
            // service is never called. Switching the flag later does not move watermarks between
            // the two stores.
            if(IgnoreAutoChildrenLoad)
            {
                // The caller receives the memory list itself, so changes made to it change the
                // stored watermarks.
                return Task.FromResult<List<IWatermarkModel>>(memoryWatermarks);   
            }

            return watermarkService.Watermarks(this);
        }

        public Task AddWatermark(IWatermarkModel model)
        {
            if (IgnoreAutoChildrenLoad)
            {
                memoryWatermarks.Add(model);
                return Task.FromResult<int>(0);
            }

            return watermarkService.AddWatermark(this, model);
        }

        public Task RemoveWatermark(IWatermarkModel model)
        {
            if (IgnoreAutoChildrenLoad)
            {
                memoryWatermarks.Remove(model);
                return Task.FromResult<int>(0);
            }
            return watermarkService.RemoveWatermark(this);
        }

        public Task<IWatermarkModel> ActiveWatermark()
        {
            if (IgnoreAutoChildrenLoad)
            {
                // In memory mode there is no active watermark, and callers receive null.
                return Task.FromResult<IWatermarkModel>(null);
            }
            return watermarkService.ActiveWatermark(this);
        }



  
        #endregion
    }
}
