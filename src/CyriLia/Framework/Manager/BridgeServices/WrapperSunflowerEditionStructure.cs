/*
 * Turns an edition structure deserialized from JSON into an IEditionModel. Most property setters
 * write straight into a private EditionModel created in the constructor, turning strings into
 * enums, dates and timestamps on the way; the getters turn them back. Sections, the sqlite/search
 * names and the epub name stay on the wrapper until Result. Result expands every page set into
 * portrait and landscape PageModels, builds the epub and search URLs, and returns that same model.
 * Populate does nothing, so the wrapper works only from JSON to model.
 */
using System;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.BridgeServices {
    public class WrapperSunflowerEditionStructure : IWrapperModel<IEditionModel> {
        /// <summary>
        /// Created once per wrapper; every mapped property reads and writes this instance, and
        /// Result returns it.
        /// </summary>
        private IEditionModel Model { get; set; }

        public WrapperSunflowerEditionStructure() {
            this.Model = new EditionModel();
            this.Model.IgnoreAutoChildrenLoad = true;
        }

        [JsonProperty("id")]
        public int StructureId {
            get { return this.Model.EstructureId; }
            set { this.Model.EstructureId = value; }
        }

        [JsonProperty("uid")]
        public string Uid {
            get { return this.Model.Uid; }
            set { this.Model.Uid = value; }
        }

        /// <summary>
        /// The JSON key "publicationId" is stored in the model's PublisherId.
        /// </summary>
        [JsonProperty("publicationId")]
        public int PublisherId {
            get { return this.Model.PublisherId; }
            set { this.Model.PublisherId = value; }
        }

        [JsonProperty("basePackUri")]
        public string BasePackUri {
            get { return this.Model.BasePackUri; }
            set { this.Model.BasePackUri = value; }
        }

        [JsonProperty("baseThumbUri")]
        public string BaseThumbUri {
            get { return this.Model.BaseThumbUri; }
            set { this.Model.BaseThumbUri = value; }
        }

        [JsonProperty("baseSearchUri")]
        public string BaseSearchUri {
            get { return this.Model.BaseSearchUri; }
            set { this.Model.BaseSearchUri = value; }
        }

        [JsonProperty("baseEpubUri")]
        public string BaseEpubUri {
            get { return this.Model.BaseEpubUri; }
            set { this.Model.BaseEpubUri = value; }
        }

        [JsonProperty("version")]
        public string Version {
            get { return this.Model.Version; }
            set { this.Model.Version = value; }
        }

        [JsonProperty("date")]
        public string Date {
            // Uses a two-digit day, a two-digit month and a four-digit year. The invariant culture
            // keeps "/" as the separator whatever the device locale. ParseExact throws
            // FormatException on any other shape, such as dashes or a single-digit day.
            get { return this.Model.Created.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture); }
            set {
                var date = DateTime.ParseExact(value, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                this.Model.Created = date;
            }
        }

        [JsonProperty("editionType")]
        public string EditionType {
            get {
                // Every type other than Ixvelio, Tablet included, reads back as "EPUB". Writing
                // "tablet" stores Ixvelio, so it reads back as "FACSIMILAR".
                return this.Model.ContentType == ContentType.Ixvelio ? "FACSIMILAR" : "EPUB";
            }
            set {
                this.Model.ContentType = this.CorrectContentType(value);
            }
        }

        [JsonProperty("landscapeNavigationMode")]
        public string LandscapeDistribution {
            // The enum name is lower-cased, giving "stacked" or "sequential", which
            // GetPublicationDistribution parses back to the same value.
            get { return this.Model.LandscapeDistribution.ToString().ToLower(); }
            set {
                this.Model.LandscapeDistribution = this.GetPublicationDistribution(value);
            }
        }

        [JsonProperty("portraitNavigationMode")]
        public string PortraitDistribution {
            get { return this.Model.PortraitDistribution.ToString().ToLower(); }
            set {
                this.Model.PortraitDistribution = this.GetPublicationDistribution(value);
            }
        }

        [JsonProperty("lastUpdate")]
        public int LastUpdate {
            // The getter narrows the model's timestamp to int; the setter widens the int to long
            // before converting it back.
            get { return (int)this.Model.LastStructureSync.Timestamp(); }
            set {
                this.Model.LastStructureSync = DateTimeUtils.ConvertFromTimestamp(Convert.ToInt64(value), false);
            }
        }

        [JsonProperty("orientation")]
        public string Orientation {
            // Universal and Landscape both read back as "landscape".
            get { return this.Model.Orientation == PublicationOrientation.Portrait ? "portrait" : "landscape"; }
            set {
                this.Model.Orientation = this.GetPublicationOrientation(value);
            }
        }

        [JsonProperty("sqlite")]
        public string SqLite { get; set; }

        [JsonProperty("search")]
        public string Search { get; set; }

        [JsonProperty("sectionNavigationLandscape")]
        public bool SectionNavigationLandscape {
            get { return this.Model.Navigation.HasFlag(InterfaceOrientation.Landscape); }
            // Both flags share one Navigation value. Each setter reads the other flag from the
            // model and rebuilds the value, so order matters. Example: with both flags currently
            // false, setting this one to false yields Portrait | Landscape, and both then read
            // back as true.
            set { this.Model.Navigation = this.GetPublicationNavigation(this.SectionNavigationPortrait, value); }
        }

        [JsonProperty("sectionNavigationPortrait")]
        public bool SectionNavigationPortrait {
            get { return this.Model.Navigation.HasFlag(InterfaceOrientation.Portrait); }
            set { this.Model.Navigation = this.GetPublicationNavigation(value, this.SectionNavigationLandscape); }
        }

        [JsonProperty("sections")]
        public List<EditionStructureSection> Sections { get; set; }

        [JsonProperty("epub")]
        public string EpubFile { get; set; }

        /// <summary>
        /// Returns at once without reading the model, so existing data is never loaded into the
        /// wrapper.
        /// </summary>
        public Task Populate(IEditionModel model) {
            return Task.CompletedTask;
        }

        public Task<IEditionModel> Result() {
            // Null Sections or PageSets are skipped. Each page set adds up to two pages, one for
            // each orientation present, and both share the section, label, order and pack fields.
            this.Sections?.ForEach(s => {
                s.PageSets?.ForEach(p => {
                    //Portrait
                    if (p.Portrait != null) {
                        // Thumb paths are joined with "/". Example: a base of "t" and a thumb of
                        // "p1.jpg" give "t/p1.jpg", while a null base gives "/p1.jpg".
                        this.Model.AddPage(new PageModel {
                            IgnoreAutoChildrenLoad = true,
                            SectionId = s.Id,
                            SectionName = s.DisplayName,
                            PageLabel = p.PageLabel,
                            OrderIndex = p.OrderIndex.ToString(),
                            Order = p.OrderIndex,
                            RichPack = p.Pack,
                            RichPackSize = p.RichPackSize,
                            PageSetId = p.Id,
                            ThumbUri = this.BaseThumbUri + "/" + p.Portrait.Thumb,
                            Frame = p.Portrait.Size,
                            Orientation = PublicationOrientation.Portrait,
                            Relationship = p.Portrait.LinkPage,
                            Bookmark = p.Portrait.Bookmark,
                            VersionStr = this.Version
                        });
                    }

                    //Landscape
                    if (p.Landscape != null) {
                        // Same fields as the portrait page, but with the landscape thumb, size,
                        // link page and bookmark.
                        this.Model.AddPage(new PageModel {
                            IgnoreAutoChildrenLoad = true,
                            SectionId = s.Id,
                            SectionName = s.DisplayName,
                            PageLabel = p.PageLabel,
                            OrderIndex = p.OrderIndex.ToString(),
                            Order = p.OrderIndex,
                            RichPack = p.Pack,
                            RichPackSize = p.RichPackSize,
                            PageSetId = p.Id,
                            ThumbUri = this.BaseThumbUri + "/" + p.Landscape.Thumb,
                            Frame = p.Landscape.Size,
                            Orientation = PublicationOrientation.Landscape,
                            Relationship = p.Landscape.LinkPage,
                            Bookmark = p.Landscape.Bookmark,
                            VersionStr = this.Version
                        });
                    }
                });
            });

            // DirectContentUrl is set only when both parts are non-empty; otherwise it is left
            // unchanged.
            if (!string.IsNullOrEmpty(this.BaseEpubUri) && !string.IsNullOrEmpty(this.EpubFile)) {
                this.Model.DirectContentUrl = this.BaseEpubUri + "/" + this.EpubFile;
            }

            // SearchUrl is always set. Example: a base of "s", a null SqLite and a Search of "idx"
            // give "s/idx"; if both names are null the result ends with "/".
            this.Model.SearchUrl = this.BaseSearchUri + "/" + (this.SqLite ?? this.Search);

            // Returns the same model each time, and calling Result again adds every page a second
            // time.
            return Task.FromResult(this.Model);
        }

        /// <summary>
        /// Null gives Tablet. "tablet" or "facsimilar" in any case gives Ixvelio, and "epub" gives
        /// Epub. Any other text stays Tablet.
        /// </summary>
        private ContentType CorrectContentType(string type) {
            var result = ContentType.Tablet;

            // Checked before ToLower, which would throw on null.
            if (type == null)
            {
                return result;
            }

            type = type.ToLower();

            switch (type)
            {
                case "tablet":
                case "facsimilar":
                    result = ContentType.Ixvelio;
                    break;
                case "epub":
                    result = ContentType.Epub;
                    break;
            }

            return result;
        }

        private PublicationSectionDistribution GetPublicationDistribution(string distribution) {
            // Only "stacked", in any case, gives Stacked; null or any other text gives Sequential.
            return distribution != null && distribution.ToLower() == "stacked" ? PublicationSectionDistribution.Stacked : PublicationSectionDistribution.Sequential;
        }

        private PublicationOrientation GetPublicationOrientation(string orientation) {
            // Null or unmatched text leaves Universal.
            var result = PublicationOrientation.Universal;

            if (orientation != null) {
                orientation = orientation.ToLower();
                if (orientation == "portrait") {
                    result = PublicationOrientation.Portrait;
                } else if (orientation == "landscape") {
                    result = PublicationOrientation.Landscape;
                }
            }

            return result;
        }

        private InterfaceOrientation GetPublicationNavigation(bool portrait, bool landscape) {
            // Both flags true or both false give Portrait | Landscape; only when exactly one is
            // true does that orientation stand alone.
            var result = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;

            if (portrait && !landscape) {
                result = InterfaceOrientation.Portrait;
            } else if (!portrait & landscape) {
                result = InterfaceOrientation.Landscape;
            }

            return result;
        }
    }

    /// <summary>
    /// Section shape read from the "sections" array; Result copies its Id and DisplayName onto
    /// every page it produces.
    /// </summary>
    public class EditionStructureSection {

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("cover")]
        public string Thumb { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("pageSets")]
        public List<EditionPageSet> PageSets { get; set; }
    }

    /// <summary>
    /// One page set; Portrait and Landscape are each optional, and a null one adds no page for that
    /// orientation.
    /// </summary>
    public class EditionPageSet {

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("sectionIndex")]
        public int SectionIndex { get; set; }

        [JsonProperty("orderIndex")]
        public int OrderIndex { get; set; }

        [JsonProperty("pack")]
        public string Pack { get; set; }

        [JsonProperty("pageLabel")]
        public string PageLabel { get; set; }

        [JsonProperty("richPackSize")]
        public int RichPackSize { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("updated")]
        public int Updated { get; set; }

        [JsonProperty("landscape")]
        public EditionPage Landscape { get; set; }

        [JsonProperty("portrait")]
        public EditionPage Portrait { get; set; }
    }

    /// <summary>
    /// One orientation of a page set: Result maps LinkPage to Relationship, Size to Frame, and
    /// Thumb into ThumbUri.
    /// </summary>
    public class EditionPage {

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("linkPage")]
        public int LinkPage { get; set; }

        [JsonProperty("bookmark")]
        public string Bookmark { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("thumb")]
        public string Thumb { get; set; }
    }

    /// <summary>
    /// JSON shape pairing an epub file name with its thumbnail.
    /// </summary>
    public class EpubFile {

        [JsonProperty("epub")]
        public string File { get; set; }

        [JsonProperty("thumb")]
        public string Thumb { get; set; }
    }
}
