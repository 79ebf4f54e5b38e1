/*
 * A page of an edition, stored in SQLite and filled from server JSON, identified in practice by
 * its page set id and orientation. Analytics and ThumbUri are unmapped views over encrypted
 * columns, read and written through GetCryptValue and SetCryptValue using the column name. Version
 * is parsed lazily from VersionStr and decides whether RichPackName is the raw rich pack value or
 * its MD5 hash. The download fields are excluded from JSON, and two of them are excluded from the
 * signature.
 */
using System;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using SQLite;
using System.Threading.Tasks;
using CyriLia.Framework.Extensions.Sqlite.Attributes;
using SQLiteNetExtensions.Attributes;
using CyriLia.Framework.iOS.Linked.Model;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IPageModel))]
    public class PageModel : Repository.Model, IPageModel, IThumbModel
    {
        public PageModel()
        {
            // The database id is local, so leaving it out of the signature keeps the signature the
            // same across devices and reinsertions.
            this.IgnorePrimaryKeyInSignature = true;
        }

        #region Properties

        [PrimaryKey]
        [AutoIncrement]
        [MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "sectionId")]
        public int SectionId { get; set; }

        [MergeLevel(Level = 1)]
        public int SectionIndex { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "sectionName")]
        public string SectionName { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "sectionDescription")]
        public string SectionDescription { get; set; }

        [MergeLevel(Level = 1), Indexed]
        [JsonProperty(PropertyName = "pageSetId")]
        public int PageSetId { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "orderIndex")]
        public string OrderIndex { get; set; }

        /// <summary>
        /// Unlike its neighbors, Order has no MergeLevel or JsonProperty.
        /// </summary>
        public int Order { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "pageLabel")]
        public string PageLabel { get; set; }

        [MergeLevel(Level = 1), Indexed]
        [JsonProperty(PropertyName = "richPack")]
        public string RichPack { get; set; }

        [MergeLevel(Level = 1)]
        public long RichPackSize { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "lastUpdate")]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// The method contains no await, so it completes synchronously. A page set of 42 yields
        /// "42".
        /// </summary>
        public async Task<string> PageToken()
        {
            return string.Format("{0}", PageSetId);
        }

        [ForeignKey(typeof(EditionModel)), MergeIgnore, JsonIgnore]
        [Indexed]
        public int EditionFK { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);
            return InternalEdition;
        }

        [JsonIgnore, MergeIgnore]
        public string CryptoAnalytics { get; set; }

        /// <summary>
        /// Nothing is stored here. The value goes encrypted into the CryptoAnalytics column, which
        /// is named by string, so renaming that property would break both accessors.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        [MergeLevel(Level = 1)]
        public string Analytics
        {
            get { return GetCryptValue("CryptoAnalytics"); }
            set { SetCryptValue("CryptoAnalytics", value); }
        }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "bookmark")]
        public string Bookmark { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "frame")]
        public string Frame { get; set; }

        [MergeLevel(Level = 1)]
        [JsonProperty(PropertyName = "relationship")]
        public int Relationship { get; set; }

        [MergeLevel(Level = 1)]
        public string Layout { get; set; }

        [JsonIgnore]
        [MergeLevel(Level = 1)]
        public PublicationOrientation Orientation { get; set; }

        [JsonIgnore]
        [MergeLevel(Level = 1)]
        public PublicationNavigation Navigation { get; set; }

        [Indexed, MergeIgnore, JsonIgnore]
        [MergeLevel(Level = 1)]
        public EditionDownloadStatus DownloadStatus { get; set; }

        /// <summary>
        /// Progress and speed change constantly during a download, and SignatureIgnore keeps them
        /// out of the signature.
        /// </summary>
        [MergeIgnore]
        [SignatureIgnore]
        [JsonIgnore]
        public double DownloadProgress { get; set; }

        [MergeIgnore]
        [SignatureIgnore]
        [JsonIgnore]
        public double DownloadSpeed { get; set; }

        [Indexed]
        [MergeIgnore, JsonIgnore]
        public double DownloadRequest { get; set; }

        [JsonIgnore]
        public double Priority { get; set; }

        [JsonIgnore]
        public double DownloadCompleted { get; set; }

        /// <summary>
        /// Ignore means the value comes only from JSON and is lost once the page is reloaded from
        /// SQLite.
        /// </summary>
        [Ignore]
        [JsonProperty(PropertyName = "rented")]
        public bool Rented { get; set; }

        #endregion

        public string CryptoThumb { get; set; }

        /// <summary>
        /// This uses the same encrypted pattern as Analytics, backed by the CryptoThumb column.
        /// </summary>
        [Ignore]
        public string ThumbUri
        {
            get
            {
                return GetCryptValue("CryptoThumb");
            }
            set
            {
                SetCryptValue("CryptoThumb", value);
            }
        }

        [Ignore]
        public string ThumbLocal { get; set; }

        [Ignore]
        public string ThumbUriForHtml { get; set; }

        private Version version;

        public string VersionStr { get; set; }

        /// <summary>
        /// The parsed version is cached on first read, so later changes to VersionStr are not seen.
        /// A null or malformed VersionStr makes the Version constructor throw.
        /// </summary>
        public Version Version
        {
            get
            {
                if (version == null)
                {
                    version = new Version(VersionStr);
                }
                return version;
            }
        }

        /// <summary>
        /// The version picks the name form. With VersionStr "2.1", Major is 2, so the MD5 hash of
        /// RichPack is returned. With "1.9", RichPack is returned unchanged.
        /// </summary>
        public string RichPackName
        {
            get
            {
                var richPack = RichPack;
                if (Version.Major >= 2)
                {
                    richPack = Security.MD5.Hash(richPack);
                }
                return richPack;
            }
        }

        /// <summary>
        /// The other page needs a PageSetId above zero, so two distinct pages with page set 0 never
        /// compare equal, though the reference check still makes an object equal to itself.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == this)
                return true;
            var val = o as PageModel;
            return val != null && val.PageSetId > 0 && val.PageSetId == PageSetId && val.Orientation == Orientation;
        }

        public override int GetHashCode()
        {
            // The hash is taken from the page set id followed by the enum name, for example
            // "12Landscape" for page set 12 in Landscape, which matches the fields Equals
            // compares.
            return string.Format("{0}{1}", PageSetId, Orientation).GetHashCode();
        }

        public const int ServerInformation = 1;
    }
}
