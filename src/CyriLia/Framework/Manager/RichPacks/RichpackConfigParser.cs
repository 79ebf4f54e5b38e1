/*
 * Turns an XML rich-pack configuration into an IRichPack object tree. LoadConfig reads the file
 * through the injected file system and passes its text, along with the file's folder, to
 * ParseContent. That folder becomes the base path that CorrectPath uses to resolve relative
 * content URLs. ParseContentSync walks page and dynamic-ad elements. ExtractSub and
 * SetSubDefaultValues call each other recursively to build each element's child and tap lists.
 * OptimizeRichPack then rewrites the tree by merging views into matching PDFs and flattening plain
 * wrapper views.
 */
namespace CyriLia.Framework.Manager.RichPacks
{
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Extensions;
    using CyriLia.Framework.IO;
    using CyriLia.Framework.Log;
    using CyriLia.Framework.Manager.RichPacks.Content;
    using CyriLia.Framework.Manager.RichPacks.Contents;
    using CyriLia.Framework.Manager.RichPacks.Events;
    using CyriLia.Framework.Manager.RichPacks.SubElements;
    using CyriLia.Framework.Notification;
    using CyriLia.Framework.Utilities.Enum;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    [LazySingletonIoC]
    public class RichpackConfigParser : IRichPackConfigParser
    {
        /// <summary>
        /// One logger is shared by every instance, since the field is static.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(RichpackConfigParser));
        /// <summary>
        /// Used for file existence checks, opening files, combining paths and finding the folder of
        /// the config file.
        /// </summary>
        private readonly IRDPFileSystem _fileSystem;

        /// <summary>
        /// Numeric attributes are parsed with this culture, so "." is the decimal separator
        /// whatever the device culture is. Callers first turn "," into "." where the code does
        /// Replace(",", "."), so "2,5" and "2.5" both become 2.5.
        /// </summary>
        private CultureInfo enUS = new CultureInfo("en-US");

        public RichpackConfigParser(IRDPFileSystem fileSystem)
        {
            this._fileSystem = fileSystem;
        }

        /// <summary>
        /// Runs the whole synchronous parse on the thread pool. A null or empty xml gives a task
        /// whose result is null. Parse exceptions, such as malformed XML rejected by
        /// XDocument.Parse, fault the returned task and are rethrown to whoever awaits it.
        /// </summary>
        public Task<IRichPack> ParseContent(string basePath, string xml)
        {
            return Task.Run(() =>
            {
                return ParseContentSync(basePath, xml);
            });
        }

        private IRichPack ParseContentSync(string basePath, string xml)
        {
            var publication = new RichPack();
            if (xml == null || string.IsNullOrEmpty(xml))
            {
                log.Error("Error parsing richPack config: xml is null or empty");
                return null;
            }

            // Only the root element's attributes and its direct children are read here. Deeper
            // levels are reached through ExtractSub.
            XElement xMagazine = XDocument.Parse(xml).Root;

            // Convert.ToBoolean on a null string gives false, so a missing attribute means no
            // reload. A value other than "true" or "false" (in any letter case) throws.
            publication.ReloadOrientation = Convert.ToBoolean(xMagazine.GetAttributeValue("reloadOrientation"));

            foreach (XElement xElement in xMagazine.Elements())
            {
                if (xElement.IsPage())
                {
                    // The page Id comes from the orientation attribute. OptimizeRichPack later
                    // compares it with "portrait" and "landscape".
                    var page = new Contents.Page { Id = xElement.GetAttributeValue("orientation") };
                    // Only children that pass IsSub are handed to ExtractSub. ExtractSub also
                    // returns null for non-sub elements, and those nulls are skipped.
                    foreach (XElement xSub in xElement.Elements().Where(child => child.IsSub()))
                    {
                        ISub sub = ExtractSub(basePath, xSub);
                        if (sub != null)
                        {
                            page.Subs.Add(sub);
                        }
                    }
                    publication.PageList.Add(page);
                }
                else if (xElement.IsDynamicAd())
                {
                    // The list is cleared each time a dynamic-ad element is met. If there are
                    // several, only the entries from the last one remain.
                    publication.DynamicList.Clear();
                    foreach (XElement xDynamic in xElement.Elements())
                    {
                        string id = xDynamic.GetAttributeValue("id");

                        // pode ter atributo 'portrait' ou 'landscape'
                        foreach (XElement xPage in xDynamic.Elements())
                        {
                            // A separate Dynamic is made for each page child, and all of them
                            // share the parent's id. A config with both a portrait and a landscape
                            // page under one id gives two entries with that id.
                            Dynamic dynamic = new Dynamic { Id = id };

                            // If the page child is neither portrait nor landscape, Orientation
                            // keeps whatever default Dynamic gives it.
                            if (xPage.IsPortraitPage())
                            {
                                dynamic.Orientation = PublicationOrientation.Portrait;
                            }
                            else if (xPage.IsLandscapePage())
                            {
                                dynamic.Orientation = PublicationOrientation.Landscape;
                            }
                            foreach (XElement xSub in xPage.Elements().Where(child => child.IsSub()))
                            {
                                ISub sub = ExtractSub(basePath, xSub);
                                if (sub != null)
                                {
                                    dynamic.Subs.Add(sub);
                                }
                            }
                            publication.DynamicList.Add(dynamic);
                        }
                    }
                }
            }


            // Optimisation runs only after every page and dynamic entry has been built, because it
            // rewrites whole sub trees.
            OptimizeRichPack(publication);

            // Stamped with local time at the end of parsing, after optimisation.
            publication.Created = DateTime.Now;
            return publication;
        }

        /// <summary>
        /// Rewrites every page's and dynamic entry's top-level sub list with OptimezeSubs. It has
        /// one extra rule for portrait and landscape pages. When the optimised page holds exactly
        /// one Scroll, and a PageReference is among that Scroll's direct children, the Scroll is
        /// replaced by a View.
        /// </summary>
        private void OptimizeRichPack(RichPack pack)
        {
            if (pack == null)
            {
                return;
            }

            pack.PageList.ForEach(page =>
            {
                // Passing a null parent makes this the top level, where wrapper views are never
                // flattened. Only the PDF/View merge applies here.
                var subs = OptimezeSubs(page.Subs, null);

                if (page.Id == "portrait" || page.Id == "landscape")
                {
                    if (subs.Count == 1 && subs[0] is Scroll)
                    {
                        var scroll = subs[0] as Scroll;

                        // Find only checks the Scroll's direct children. A PageReference nested
                        // deeper does not trigger the swap.
                        if (scroll.Childs.Find(c => c is PageReference) != null)
                        {
                            // The new View takes only the Scroll's Rect, so Scroll-only settings
                            // such as zoom and paging are dropped. The child list object is
                            // shared, not copied.
                            var view = new View { Rect = scroll.Rect };
                            view.Childs = scroll.Childs;
                            subs.Clear();
                            subs.Add(view);
                        }
                    }
                }

                page.Subs = subs;
            });

            pack.DynamicList.ForEach(obj =>
            {
                var subs = OptimezeSubs(obj.Subs, null);
                obj.Subs = subs;
            });
        }

        /// <summary>
        /// Optimises depth-first. Each sub's children are optimised first, with that sub as their
        /// parent, and replace its Childs. Then the sub itself is either merged, flattened or kept.
        /// lastSub always holds the previous input sub, even one that was merged or flattened away,
        /// so each rule only looks one input sub back.
        /// </summary>
        private List<ISub> OptimezeSubs(List<ISub> subs, ISub parent)
        {
            List<ISub> listNewSubs = new List<ISub>();
            ISub lastSub = null;

            // Iterates over a copy of the incoming list; results are collected in a new list.
            subs.ToList().ForEach(sub =>
            {

                // The recursion happens before the merge and wrapper checks. A View merged into a
                // PDF therefore hands over children that are already optimised.
                List<ISub> childs = OptimezeSubs(sub.Childs, sub);
                sub.Childs = childs;

                if (lastSub != null)
                {
                    // Merge rule: when a childless PDF or PdfAsset is directly followed by a View
                    // with an equal Rect, the View's taps and children move onto the PDF and the
                    // View is left out. Example: [PDF rect R, View rect R with 2 taps] becomes
                    // [PDF rect R with 2 taps].
                    if (lastSub is PDF || lastSub is PdfAsset)
                    {
                        if (sub is View && lastSub.Childs.Count == 0 && lastSub.Rect.Equals(sub.Rect))
                        {
                            lastSub.Taps.AddRange(sub.Taps);
                            lastSub.Childs.AddRange(sub.Childs);
                            // The merged View becomes lastSub, so a third sub cannot merge into
                            // the same PDF through this View.
                            lastSub = sub;
                            return;
                        }
                    }
                }

                // This check comes after the merge check. A wrapper-like View that follows a
                // matching childless PDF is merged into the PDF, not flattened.
                if (parent != null)
                {
                    // A View at origin 0,0 with no taps and no colour is treated as a pure
                    // wrapper. Its children are optimised again against the grandparent and
                    // added to the output in its place, and the wrapper is dropped. Width and
                    // height are not checked.
                    if (sub is View && (sub as View).Rect.X == 0 && (sub as View).Rect.Y == 0 && (sub as View).Taps.Count == 0 && string.IsNullOrEmpty((sub as View).Color))
                    {
                        var childsView = OptimezeSubs((sub as View).Childs, parent);
                        listNewSubs.AddRange(childsView);

                        // The dropped wrapper is still recorded as lastSub. A PDF-merge check on
                        // the next sibling then sees a View, not a PDF.
                        lastSub = sub;
                        return;
                    }
                }

                listNewSubs.Add(sub);
                lastSub = sub;
            });

            return listNewSubs;
        }

        /// <summary>
        /// Returns null when the file does not exist or when reading or parsing throws. The
        /// exception is only logged. The file's folder, not its full path, is the base path for
        /// relative URLs.
        /// </summary>
        public async Task<IRichPack> LoadConfig(string configPath)
        {
            IRichPack publication = null;

            try
            {
                if (await _fileSystem.File.Exists(configPath).ConfigureAwait(false))
                {
                    // The using block disposes the stream once the XML text has been read and
                    // parsed, including when an exception leaves the block.
                    using (var stream = await _fileSystem.File.OpenRead(configPath).ConfigureAwait(false))
                    {
                        var reader = new StreamReader(stream);
                        var folder = _fileSystem.Path.FileFolder(configPath);
                        var xml = await reader.ReadToEndAsync().ConfigureAwait(false);

                        // Awaiting the parse task here brings any parse exception into the catch
                        // below.
                        publication = await ParseContent(folder, xml).ConfigureAwait(false);

                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                publication = null;
                log.Error(e);
            }

            return publication;
        }

        /// <summary>
        /// A null or empty contentPath gives "". Any value containing the lowercase substring
        /// "http" anywhere is returned unchanged as an absolute address. Every other value is
        /// joined to basePath with the file system's Combine. For example, base "packs/p1" and
        /// "img/a.png" give the combined form of those two parts.
        /// </summary>
        public string CorrectPath(string basePath, string contentPath)
        {
            if (string.IsNullOrEmpty(contentPath))
            {
                return "";
            }
            if (contentPath.Contains("http") == false)
            {
                return _fileSystem.Path.Combine(basePath, contentPath);
            }
            return contentPath;
        }

        /// <summary>
        /// Maps one XML element to a sub type by testing the element predicates in a fixed order,
        /// and the first match wins. Every branch returns, so the plain if before Is360 acts like
        /// the else-if chain. A sub element that matches none of the predicates still becomes a
        /// plain View. Every branch calls SetSubDefaultValues, which parses the element's nested
        /// subs and taps recursively.
        /// </summary>
        private ISub ExtractSub(string basePath, XElement element)
        {
            if (!element.IsSub())
            {
                return null;
            }

            if (element.IsView())
            {
                var view = new View();
                SetSubDefaultValues(basePath, element, view);

                // A missing "expanded" attribute gives false.
                view.Expanded = Convert.ToBoolean(element.GetAttributeValue("expanded"));

                return view;
            }

            else if (element.IsPDF())
            {
                var pdf = new PDF();
                SetSubDefaultValues(basePath, element, pdf);
                pdf.Url = CorrectPath(basePath, element.GetAttributeValue("url"));
                return pdf;
            }

            else if (element.IsPDFAsset())
            {
                var pdf = new PdfAsset();
                SetSubDefaultValues(basePath, element, pdf);
                pdf.Asset = element.GetAttributeValue("asset");
                // A missing page attribute gives 0. Values outside the Int16 range throw.
                pdf.Page = Convert.ToInt16(element.GetAttributeValue("page"));
                return pdf;
            }

            else if (element.IsText())
            {
                var text = new Text();
                SetSubDefaultValues(basePath, element, text);

                text.UID = element.GetAttributeValue("uid");

                return text;
            }

            else if (element.IsFragment())
            {
                var fragment = new Fragments();
                SetSubDefaultValues(basePath, element, fragment);

                fragment.Url = CorrectPath(basePath, element.GetAttributeValue("url"));
                // Missing rows or cols give 0.
                fragment.Rows = Convert.ToInt32(element.GetAttributeValue("rows"));
                fragment.Cols = Convert.ToInt32(element.GetAttributeValue("cols"));

                return fragment;
            }

            else if (element.IsImage())
            {
                var image = new Image();
                SetSubDefaultValues(basePath, element, image);
                // SetImageProperties runs after SetSubDefaultValues and swallows its own failures,
                // so a broken properties block never stops the image from being returned.
                SetImageProperties(element, image);

                image.ClipView = Convert.ToBoolean(element.GetAttributeValue("clipView"));
                image.ContentMode = ExtractContentMode(element);
                image.RichElementName = Convert.ToString(element.GetAttributeValue("richElementName"));
                // The url attribute wins when present, and imagePath is used only when url is
                // absent. Either value then goes through CorrectPath.
                image.Url = CorrectPath(basePath, element.Attribute("url") == null ? Convert.ToString(element.GetAttributeValue("imagePath")) : Convert.ToString(element.GetAttributeValue("url")));
                return image;
            }
            else if (element.IsScroll())
            {
                var scroll = new Scroll();
                SetSubDefaultValues(basePath, element, scroll);

                scroll.Name = element.GetAttributeValue("name");
                scroll.RichElementName = element.GetAttributeValue("richElementName");
                scroll.Bounces = Convert.ToBoolean(element.GetAttributeValue("bounces"));
                scroll.DistributeHorizontal = Convert.ToBoolean(element.GetAttributeValue("distributeHorizontal"));
                scroll.DistributeVertical = Convert.ToBoolean(element.GetAttributeValue("distributeVertical"));
                scroll.HideHotspotsOnScroll = Convert.ToBoolean(element.GetAttributeValue("hideHotspotsOnScroll"));
                scroll.HorizontalBar = Convert.ToBoolean(element.GetAttributeValue("horizontalBar"));
                scroll.VerticalBar = Convert.ToBoolean(element.GetAttributeValue("verticalBar"));
                scroll.ZoomEnabled = Convert.ToBoolean(element.GetAttributeValue("zoomEnabled"));
                scroll.Paging = Convert.ToBoolean(element.GetAttributeValue("paging"));
                // A missing attribute falls back to "1". A value of 0, whether parsed or given, is
                // then raised to 1 below, so both zoom limits end up non-zero. For example,
                // maxZoom="0" gives 1, and minZoom="0,5" gives 0.5.
                scroll.MaxZoom = Convert.ToDouble(element.GetAttributeValue("maxZoom")?.Replace(",", ".") ?? "1", enUS);
                scroll.MinZoom = Convert.ToDouble(element.GetAttributeValue("minZoom")?.Replace(",", ".") ?? "1", enUS);
                scroll.MaxZoom = (scroll.MaxZoom == 0 ? 1 : scroll.MaxZoom);
                scroll.MinZoom = (scroll.MinZoom == 0 ? 1 : scroll.MinZoom);
                scroll.Offset = Point.Create(element.GetAttributeValue("offset"));

                return scroll;
            }
            else if (element.IsWebView())
            {
                var web = new WebView();
                SetSubDefaultValues(basePath, element, web);
                web.ScalesPageToFit = Convert.ToBoolean(element.GetAttributeValue("scalesPageToFit"));
                web.ClassName = ExtractClassName(element);
                web.Url = CorrectPath(basePath, element.GetAttributeValue("url"));
                return web;
            }
            else if (element.IsWebViewUsingAsset())
            {
                // Unlike WebView, the url is stored raw without CorrectPath, next to the separate
                // asset attribute.
                var webAssets = new CyriLia.Framework.iOS.Linked.Manager.RichPacks.SubElements.WebViewAsset();
                SetSubDefaultValues(basePath, element, webAssets);
                webAssets.ScalesPageToFit = Convert.ToBoolean(element.GetAttributeValue("scalesPageToFit"));
                webAssets.ClassName = ExtractClassName(element);
                webAssets.Url = element.GetAttributeValue("url");
                webAssets.Asset = element.GetAttributeValue("asset");

                return webAssets;
            }
            else if (element.IsVideo())
            {
                var media = new Video();
                SetSubDefaultValues(basePath, element, media);
                media.AutoPlay = Convert.ToBoolean(element.GetAttributeValue("autoPlay"));
                media.HideControllers = Convert.ToBoolean(element.GetAttributeValue("hideControllers"));
                media.Repeat = Convert.ToBoolean(element.GetAttributeValue("repeat"));
                // Video URLs go through CorrectPath like other file-based content, so relative
                // paths are resolved against the config folder.
                media.Url = CorrectPath(basePath, element.GetAttributeValue("url"));
                return media;
            }
            if (element.Is360())
            {
                var img360 = new Image360();
                SetSubDefaultValues(basePath, element, img360);
                // Set360Properties needs basePath because each frame's url is resolved through
                // CorrectPath.
                Set360Properties(basePath, element, img360);

                return img360;
            }
            else if (element.IsDynamic())
            {
                var link = new PageReference();
                SetSubDefaultValues(basePath, element, link);
                SetPageReferenceProperties(element, link);
                return link;
            }
            else if (element.IsStateContainer())
            {
                var slide = new StateContainer();
                SetSubDefaultValues(basePath, element, slide);
                SetSlideProperties(basePath, element, slide);
                return slide;
            }

            var subView = new View();
            SetSubDefaultValues(basePath, element, subView);

            return subView;
        }

        /// <summary>
        /// Fills a StateContainer from its order, states and properties children. The whole body
        /// sits in a try with an empty catch. An exception at any step silently skips the steps
        /// after it, and what was set before stays on the slide.
        /// </summary>
        private void SetSlideProperties(string basePath, XElement element, StateContainer slide)
        {
            try
            {
                foreach (var order in element.GetElement("order").Elements())
                {
                    // StateOrder keeps the text of each order child in document order, and state
                    // ids are expected to match these entries.
                    slide.StateOrder.Add(order.Value);
                }

                var transitionDuration = element.GetAttributeValue("transitionDuration");
                if (transitionDuration == null)
                {
                    // A missing attribute defaults to 0.5. The value is parsed with en-US, without
                    // the comma replacement used elsewhere.
                    transitionDuration = "0.5";
                }
                slide.TransitionDuration = (float)Convert.ToDouble(transitionDuration, enUS);

                foreach (var stateElement in element.GetElement("states").Elements())
                {
                    // Every state element becomes a View, whatever its tag. SetSubDefaultValues
                    // still parses the state's own nested subs and taps.
                    var state = new View();
                    SetSubDefaultValues(basePath, stateElement, state);
                    string stateId = stateElement.GetAttributeValue("id");
                    slide.States.Add(stateId, state);
                }


                var desc = new Description();

                var infos = element.GetElement("properties");

                // The Description is attached before it is filled. A failure partway through the
                // properties block still leaves a partly filled Description on the slide.
                slide.Description = desc;

                var initId = element.GetAttributeValue("initState");

                // An empty or missing initState leaves InitState at whatever value it had before.
                if (!string.IsNullOrEmpty(initId))
                {
                    slide.InitState = initId;
                }


                if (infos != null)
                {
                    // Unlike Set360Properties, none of these chained lookups is null-checked. A
                    // missing descriptions, styles, Title or description element throws, and the
                    // catch below drops everything after it.
                    var xDesc = infos.GetElement("descriptions")
                                    .GetElement("description");

                    desc.Title = xDesc.GetElementValue("Title");
                    desc.Subject = xDesc.GetElementValue("subject");

                    desc.TitleStyle = new FontStyle();
                    desc.SubjectStyle = new FontStyle();

                    var styles = infos.GetElement("styles")
                                      .GetElement("style");

                    var xTitleStyle = styles.GetElement("Title");

                    desc.TitleStyle.Font = xTitleStyle.GetAttributeValue("font");
                    desc.TitleStyle.Color = xTitleStyle.GetColorAttribute();
                    desc.TitleStyle.Hidden = Convert.ToBoolean(xTitleStyle.GetAttributeValue("hidden"));
                    desc.TitleStyle.Size = Convert.ToInt32(xTitleStyle.GetAttributeValue("size"));

                    var xSubjectStyle = styles.GetElement("description");

                    desc.SubjectStyle.Font = xSubjectStyle.GetAttributeValue("font");
                    desc.SubjectStyle.Color = xSubjectStyle.GetColorAttribute();
                    desc.SubjectStyle.Hidden = Convert.ToBoolean(xSubjectStyle.GetAttributeValue("hidden"));
                    desc.SubjectStyle.Size = Convert.ToInt32(xSubjectStyle.GetAttributeValue("size"));

                    foreach (var eventEffect in infos.GetElement("events").Elements())
                    {
                        ComponentActionType type;
                        // Enum.TryParse is case-sensitive and leaves the default enum value on
                        // failure, so unknown types are dropped only if that default is Undefined.
                        Enum.TryParse<ComponentActionType>(eventEffect.GetAttributeValue("type"), out type);

                        if (type != ComponentActionType.Undefined)
                        {
                            string selector = eventEffect.GetAttributeValue("selector");
                            // Delay is parsed with en-US and without turning "," into ".", so
                            // "0,5" throws and ends the loop.
                            double delay = Convert.ToDouble(eventEffect.GetAttributeValue("delay"), enUS);
                            bool stopAtEnd = Convert.ToBoolean(eventEffect.GetAttributeValue("stopAtEnd"));


                            var action = new ComponentAction();
                            action.Type = type;
                            action.Selector = selector;
                            action.Delay = (float)delay;
                            action.StopAtEnd = stopAtEnd;

                            desc.Actions.Add(action);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the element's id attribute into FullId. Any exception is sent as a warning system
        /// message and logged, not rethrown.
        /// </summary>
        private void SetPageReferenceProperties(XElement element, PageReference pageReference)
        {
            try
            {
                string id = element.GetAttributeValue("id");
                pageReference.FullId = id;
            }
            catch (Exception exc)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Warning, exc).Send();
                log.Error("SetPageReferenceProperties", exc);
            }
        }

        /// <summary>
        /// Reads the optional properties block of an image. When properties is missing, nothing
        /// changes. When it is present, any missing inner element throws and the exception is
        /// swallowed by the empty catch.
        /// </summary>
        private void SetImageProperties(XElement element, Image image)
        {
            try
            {
                var desc = new Description();

                var infos = element.GetElement("properties");

                if (null != infos)
                {
                    var xDesc = infos.GetElement("descriptions")
                                    .GetElement("description");

                    desc.Title = xDesc.GetElementValue("Title");
                    desc.Subject = xDesc.GetElementValue("subject");

                    desc.TitleStyle = new FontStyle();
                    desc.SubjectStyle = new FontStyle();

                    var styles = infos.GetElement("styles")
                                      .GetElement("style");

                    var xTitleStyle = styles.GetElement("Title");

                    desc.TitleStyle.Font = xTitleStyle.GetAttributeValue("font");
                    desc.TitleStyle.Color = xTitleStyle.GetColorAttribute();
                    desc.TitleStyle.Hidden = Convert.ToBoolean(xTitleStyle.GetAttributeValue("hidden"));
                    desc.TitleStyle.Size = Convert.ToInt32(xTitleStyle.GetAttributeValue("size"));

                    var xSubjectStyle = styles.GetElement("description");

                    desc.SubjectStyle.Font = xSubjectStyle.GetAttributeValue("font");
                    desc.SubjectStyle.Color = xSubjectStyle.GetColorAttribute();
                    desc.SubjectStyle.Hidden = Convert.ToBoolean(xSubjectStyle.GetAttributeValue("hidden"));
                    desc.SubjectStyle.Size = Convert.ToInt32(xSubjectStyle.GetAttributeValue("size"));

                    // Only the exact lowercase "fullscreen" selects Fullscreen. Any other value
                    // selects Other, and a missing mode attribute throws.
                    image.Mode = styles.GetAttributeValue("mode").Equals("fullscreen") ? StyleMode.Fullscreen : StyleMode.Other;
                    // Description is only assigned after every style lookup has succeeded, so an
                    // earlier failure leaves image.Description unset.
                    image.Description = desc;

                    var xBg = styles.GetElement("background");
                    image.BackgroundColor = xBg.GetColorAttribute();

                    var xInteractions = infos.GetElement("interactions");
                    // Missing interaction values give false through Convert.ToBoolean on null.
                    image.Expandable = Convert.ToBoolean(xInteractions.GetElementValue("expandable"));
                    image.Draggable = Convert.ToBoolean(xInteractions.GetElementValue("draggable"));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the optional properties block of a 360 image with more null tolerance than
        /// SetImageProperties. A missing Title style, description style or interactions element is
        /// skipped, not treated as an error. Exceptions from the other lookups are sent as a
        /// warning system message and logged.
        /// </summary>
        private void Set360Properties(string basePath, XElement element, Image360 image)
        {
            try
            {
                var desc = new Description();

                var infos = element.GetElement("properties");

                if (null != infos)
                {
                    var xDesc = infos.GetElement("descriptions")
                                    .GetElement("description");

                    desc.Title = xDesc.GetElementValue("Title");
                    desc.Subject = xDesc.GetElementValue("subject");

                    desc.TitleStyle = new FontStyle();
                    desc.SubjectStyle = new FontStyle();

                    var styles = infos.GetElement("styles")
                                      .GetElement("style");

                    XElement xTitleStyle = null;

                    if (styles != null)
                    {
                        xTitleStyle = styles.GetElement("Title");
                    }

                    if (xTitleStyle != null)
                    {
                        desc.TitleStyle.Font = xTitleStyle.GetAttributeValue("font");
                        desc.TitleStyle.Color = xTitleStyle.GetColorAttribute();
                        desc.TitleStyle.Hidden = Convert.ToBoolean(xTitleStyle.GetAttributeValue("hidden"));
                        desc.TitleStyle.Size = Convert.ToInt32(xTitleStyle.GetAttributeValue("size"));
                    }

                    var xSubjectStyle = styles.GetElement("description");

                    if (xSubjectStyle != null)
                    {
                        desc.SubjectStyle.Font = xSubjectStyle.GetAttributeValue("font");
                        desc.SubjectStyle.Color = xSubjectStyle.GetColorAttribute();
                        desc.SubjectStyle.Hidden = Convert.ToBoolean(xSubjectStyle.GetAttributeValue("hidden"));
                        desc.SubjectStyle.Size = Convert.ToInt32(xSubjectStyle.GetAttributeValue("size"));
                    }

                    // Unlike the plain image case, mode is lowered before comparing, so
                    // "Fullscreen" also selects Fullscreen. A missing styles element or mode
                    // attribute selects Other.
                    image.Mode = styles?.GetAttributeValue("mode")?.ToLower()?.Equals("fullscreen") == true ? StyleMode.Fullscreen : StyleMode.Other;
                    image.Description = desc;

                    var xBg = styles.GetElement("background");

                    image.BackgroundColor = xBg.GetColorAttribute();

                    var xInteractions = infos.GetElement("interactions");

                    if( xInteractions != null)
                    {
                        image.Expandable = Convert.ToBoolean(xInteractions.GetElementValue("expandable"));
                        image.Draggable = Convert.ToBoolean(xInteractions.GetElementValue("draggable"));
                        image.MoveOnTouch = Convert.ToBoolean(xInteractions.GetElementValue("moveOnTouch"));
                        image.StartOnTap = Convert.ToBoolean(xInteractions.GetElementValue("startOnTap"));
                        image.AutoPlay = Convert.ToBoolean(xInteractions.GetElementValue("autoPlay"));
                        image.Loop = Convert.ToBoolean(xInteractions.GetElementValue("loop"));
                        // Missing numeric values give 0 for Repeat and FrameInterval.
                        // FrameInterval accepts a comma decimal separator because of the Replace.
                        image.Repeat = Convert.ToInt32(xInteractions.GetElementValue("repeat"));
                        image.FrameInterval = Convert.ToDouble(xInteractions.GetElementValue("frameInterval")?.Replace(",", "."), enUS);
                        image.ResetRepeatCountOnComplete = Convert.ToBoolean(xInteractions.GetElementValue("resetRepeatCountOnComplete"));
                    }

                    var frames = new List<FileRef>();

                    // Each file child becomes one frame in document order. The id must fit in
                    // Int16, and the url is resolved against basePath.
                    foreach (var file in infos.GetElement("content").GetElement("files").Elements())
                    {
                        frames.Add(new FileRef { Id = Convert.ToInt16(file.GetAttributeValue("id")), Url = CorrectPath(basePath, file.GetAttributeValue("url")) });
                    }

                    image.Images = frames;

                    // Set last, inside the properties check. When properties is missing or an
                    // earlier step throws, RichElementName is never assigned.
                    image.RichElementName = Convert.ToString(element.GetAttributeValue("richElementName"));
                }
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Warning, e).Send();
                log.Error("can't set image properties", e);
            }
        }

        /// <summary>
        /// Sets the attributes shared by every sub and builds its Childs and Taps from scratch. Any
        /// lists the sub had before are replaced. All children are passed to ExtractSub, which
        /// returns null for non-sub elements, so those are dropped from Childs. A second pass over
        /// the same children collects only tap events.
        /// </summary>
        private void SetSubDefaultValues(string basePath, XElement element, Sub sub)
        {
            sub.Id = element.GetAttributeValue("id");
            sub.ClipView = Convert.ToBoolean(element.GetAttributeValue("clipView"));
            sub.Color = element.GetAttributeValue("color");
            // The Rect comes from the rect attribute string through the CoreRect constructor.
            // OptimezeSubs later compares these Rects with Equals for merging and checks X and Y
            // for wrapper flattening.
            sub.Rect = new CoreRect(element.GetAttributeValue("rect"));
            sub.ResizeSubviews = Convert.ToBoolean(element.GetAttributeValue("resizeSubviews"));
            // HasRestriction is read from the professorOnly attribute, and is false when that
            // attribute is missing.
            sub.HasRestriction = Convert.ToBoolean(element.GetAttributeValue("professorOnly"));

            sub.Childs = new List<ISub>();

            foreach (var xChild in element.Elements())
            {
                ISub child = ExtractSub(basePath, xChild);
                if (child != null)
                {
                    sub.Childs.Add(child);
                }
            }

            sub.Taps = new List<ITap>();

            foreach (var xChild in element.Elements())
            {
                if (xChild.IsTapEvent())
                {
                    sub.Taps.Add(ExtractTap(basePath, xChild));
                }
            }
        }

        /// <summary>
        /// Builds a Tap from its attributes and recursively adds nested tap-event children. A
        /// missing delay gives 0, and the url is resolved through CorrectPath.
        /// </summary>
        private Tap ExtractTap(string basePath, XElement element)
        {
            var tap = new Tap();

            tap.Id = element.GetAttributeValue("id");
            tap.Name = element.GetAttributeValue("name");
            tap.Rect = CoreRect.Make(element.GetAttributeValue("rect"));
            tap.RectLink = CoreRect.Make(element.GetAttributeValue("rectLink"));
            tap.RichElementName = element.GetAttributeValue("richElementName");
            tap.StartAuto = Convert.ToBoolean(element.GetAttributeValue("startAuto"));
            tap.Delay = Convert.ToDouble(element.GetAttributeValue("delay")?.Replace(",", "."), enUS);
            tap.Type = ExtractTapEventType(element);
            tap.Uri = CorrectPath(basePath, element.GetAttributeValue("url"));
            tap.Content = element.GetAttributeValue("content");
            tap.Target = element.GetAttributeValue("target");
            tap.AbsolutePosition = Convert.ToBoolean(element.GetAttributeValue("absolute"));
            tap.HasRestriction = Convert.ToBoolean(element.GetAttributeValue("professorOnly"));

            foreach (var xChild in element.Elements())
            {
                if (xChild.IsTapEvent())
                {
                    var child = ExtractTap(basePath, xChild);
                    // The child's RectLink is overwritten after its own extraction, so each direct
                    // child takes its parent's RectLink. A grandchild keeps the value its own
                    // parent parsed, because that assignment ran before its parent's RectLink was
                    // replaced.
                    child.RectLink = tap.RectLink;
                    tap.Taps.Add(child);
                }
            }

            return tap;
        }

        /// <summary>
        /// Lowers the className value with the current culture before matching, so "AudioPlayer"
        /// and "audioplayer" both map to AudioPlayer. A missing, empty or unlisted value gives
        /// Unknown.
        /// </summary>
        private WebViewClassName ExtractClassName(XElement element)
        {
            string value = element.GetAttributeValue("className");
            if (value == null || String.IsNullOrEmpty(value))
            {
                return WebViewClassName.Unknown;
            }

            value = value.ToLower();

            switch (value)
            {
                case "questionary":
                    return WebViewClassName.Questionary;
                case "webview":
                    return WebViewClassName.WebView;
                case "audioplayer":
                    return WebViewClassName.AudioPlayer;
            }

            return WebViewClassName.Unknown;
        }

        /// <summary>
        /// Matching is case-sensitive, so "aspectFit" maps to Unknown.
        /// </summary>
        private ContentMode ExtractContentMode(XElement element)
        {
            // A missing or empty value and any unlisted value all fall through to Unknown.
            string value = element.GetAttributeValue("contentMode");
            if (value != null && !string.IsNullOrEmpty(value))
            {
                switch (value)
                {
                    case "center":
                        return ContentMode.Center;
                    case "aspectfit":
                        return ContentMode.AspectFit;
                    case "scaletofill":
                        return ContentMode.ScaleToFill;
                    case "top":
                        return ContentMode.Top;
                    case "topleft":
                        return ContentMode.TopLeft;
                    case "topright":
                        return ContentMode.TopRight;
                    case "bottom":
                        return ContentMode.Bottom;
                    case "bottomleft":
                        return ContentMode.BottomLeft;
                    case "bottomright":
                        return ContentMode.BottomRight;
                    case "left":
                        return ContentMode.Left;
                    case "right":
                        return ContentMode.Right;
                    case "redraw":
                        return ContentMode.Redraw;
                }
            }
            return ContentMode.Unknown;
        }

        internal TapEventType ExtractTapEventType(XElement element)
        {
            // A missing type attribute reaches TryParse as null, which fails and leaves result at
            // the default value.
            string t = element.GetAttributeValue("type");
            TapEventType result = TapEventType.Unknown;
            // On a failed parse TryParse sets result to the enum's default value, overwriting the
            // Unknown set above. Matching is case-sensitive.
            Enum.TryParse<TapEventType>(t, out result);
            return result;
        }
    }
}
