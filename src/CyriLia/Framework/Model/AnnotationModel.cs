/*
 * Persists a reader's annotation in the SQLite table AnnotationModelV2_1 and maps it to JSON under
 * its own property names. Title, subtitle, content, comment and thumbnail URI are stored only in
 * Crypto* columns. Each is exposed through an ignored property that calls GetCryptValue or
 * SetCryptValue, so JSON carries the values those calls return. The linked edition is loaded
 * lazily and cached, and the page is looked up on demand from PageSetId. Start and end points are
 * kept as JSON strings, and setting either point property notifies PositionUpdated.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Extensions.Sqlite.Attributes;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    [SQLite.Table("AnnotationModelV2_1")]
    [InstanceIoC(SpecificType = typeof(IAnnotationModel))]
    public class AnnotationModel : SyncModel<IAnnotationModel>, IAnnotationModel
    {
        /// <summary>
        /// Raised by both position setters after the string column is written. It is neither a
        /// column nor serialized, so a freshly loaded or deserialized instance has no listener.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public Action<IAnnotationModel> PositionUpdated {get;set;}

        [PrimaryKey]
		[AutoIncrement]
        [MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Column linking to EditionModel; InternalEdition is the object side of the same relation.
        /// </summary>
        [ForeignKey(typeof(EditionModel))]
        [JsonIgnore]
        public int EditionFK { get; set; }

        [ManyToOne]
        [MergeIgnore]
        [JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// Fetches through GetChildrenReference only while InternalEdition is null and returns the
        /// cached object afterwards. Later calls keep that object even if EditionFK changes.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
			if (InternalEdition == null)
			{
				InternalEdition = await GetChildrenReference <EditionModel>(nameof(InternalEdition));
			}
			return InternalEdition;
		}

        public DateTime Created { get; set; }

        [JsonProperty(PropertyName = "authorId")]
        public int AuthorId { get; set; }

        [JsonProperty(PropertyName = "pageSetId")]
        public string PageSetId { get; set; }

        /// <summary>
        /// Stored column behind Title; it is hidden from JSON and merges, so only the Title
        /// accessor exposes the value.
        /// </summary>
        [MergeIgnore]
        [JsonIgnore]
        public string CryptoTitle { get; set; }

        /// <summary>
        /// Not a column. The getter and setter route through GetCryptValue and SetCryptValue using
        /// the name of CryptoTitle. SubTitle, Content, Comment and ThumbUri follow the same pattern
        /// with their own columns.
        /// </summary>
        [Ignore]
        [MergeIgnore]
        [JsonProperty(PropertyName = "title")]
        public string Title
        { 
            get
            {
                return GetCryptValue(nameof(CryptoTitle));
            }
            set
            {
                SetCryptValue(nameof(CryptoTitle), value);
            }
        }

        [MergeIgnore]
        [JsonIgnore]
        public string CryptoSubTitle { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "subTitle")]
        public string SubTitle 
        { 
            get
            {
                return GetCryptValue(nameof(CryptoSubTitle));
            }
            set
            {
                SetCryptValue(nameof(CryptoSubTitle), value);
            }
        }

        [MergeIgnore]
        [JsonIgnore]
        public string CryptoContent { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "content")]
        public string Content
        {
            get
            {
                return GetCryptValue(nameof(CryptoContent));
            }
            set
            {
                SetCryptValue(nameof(CryptoContent), value);
            }
        }

        [MergeIgnore]
        [JsonIgnore]
        public string CryptoComment { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "comment")]
        public string Comment
        { 
            get
            {
                return GetCryptValue(nameof(CryptoComment));
            }
            set
            {
                SetCryptValue(nameof(CryptoComment), value);
            }
        }

        [JsonProperty(PropertyName = "public")]
        public bool Public { get; set; }

        /// <summary>
        /// Serialized form of StartPosition as written by CorePoint.ToJson; StartPosition parses it
        /// again through CorePoint.MakePoint on every read.
        /// </summary>
        [JsonProperty(PropertyName = "startPositionStr")]
        public string StartPositionStr { get; set; }


        [Ignore]
        [MergeIgnore]
        [JsonIgnore]
        [SignatureIgnore]
        public ICorePoint StartPosition
        {
            get
            {
                return CorePoint.MakePoint(StartPositionStr);
            }
            set
            {
                // Anything that is not a CorePoint, null included, sets the column to null before
                // listeners are notified.
                var point = value as CorePoint;
                StartPositionStr = point == null? null : point.ToJson();

                PositionUpdated?.Invoke(this);
            }
        }

        /// <summary>
        /// PageSetId is held as a string. When it parses as an integer, the first portrait
        /// PageModel with that page set is returned; otherwise null is returned without a query.
        /// Example: "12" queries pages with PageSetId 12, while "abc" yields null.
        /// </summary>
        public async Task<IPageModel> Page()
        {
            int pageSetId = 0;
            if(Int32.TryParse(PageSetId, out pageSetId))
            {
                return await Repository.QueryFirst<PageModel>(p => p.PageSetId == pageSetId && p.Orientation ==  CyriLia.Framework.Utilities.Enum.PublicationOrientation.Portrait).ConfigureAwait(false);
            }
            return null;            
        }

        [JsonProperty(PropertyName = "endPositionStr")]
        public string EndPositionStr { get; set; }

        [Ignore]
        [MergeIgnore]
        [JsonIgnore]
        public ICorePoint EndPosition
        { 
            get
            {
                return CorePoint.MakePoint(EndPositionStr);
            }
            set
            {
                // Unlike StartPosition, a null point stores an empty string rather than null.
                EndPositionStr = value == null? "" : (value as CorePoint).ToJson();
                PositionUpdated?.Invoke(this);
            }
        }

        [JsonProperty(PropertyName = "highLightColor")]
        public string HighLightColor { get; set; }

        /// <summary>
        /// Runtime-only flag, excluded from the table, JSON, merges and the signature.
        /// </summary>
        [Ignore]
        [MergeIgnore]
        [JsonIgnore]
        [SignatureIgnore]
        public bool Active { get; set; }

        /// <summary>
        /// Stored column behind ThumbUri; ThumbLocal and ThumbUriForHtml next to it are not
        /// columns.
        /// </summary>
        public string CryptoThumb { get; set; }

        [Ignore]
        public string ThumbUri {
            get
            {
                return GetCryptValue(nameof(CryptoThumb));
            }
            set
            {
                SetCryptValue(nameof(CryptoThumb), value);
            }
        }

        [Ignore]
        public string ThumbLocal { get; set; }

        [Ignore]
        public string ThumbUriForHtml { get; set; }

        public float CenterXInPercent { get; set; }

        public float CenterYInPercent { get; set; }

        /// <summary>
        /// Stamps Created with local time whenever the record is about to be inserted, then runs
        /// the base PreInsert.
        /// </summary>
        public override void PreInsert()
        {
            Created = DateTime.Now;
            base.PreInsert();
        }
    }
}
