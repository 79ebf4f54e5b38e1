/*
 * Hosts one EPUB chapter in a web view inside a container, with a background view and a progress
 * spinner on top, and tracks where the reader is inside that chapter. PrePrepare sets the chapter
 * index. Prepare reads the chapter HTML, injects stylesheet and script tags, and completes
 * ContentTask. Load waits on that task and hands the HTML to the web view. The web view's
 * end-of-load callback then applies styles, runs page scripts, fades the content in, restores
 * highlights and jumps to any pending anchor. Progress and visible-page callbacks from the web
 * view become reading-time text, chapter history and page append/remove messages. Unload resets
 * the per-chapter state for the next chapter, and Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader.Epub;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader.Epub
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IEpubChapterViewController))]
    public class EpubChapterViewController : IEpubChapterViewController
    {
        public IEpubService EpubService { get; set; }
        public IDeviceInfo DeviceInfo { get; set;}
        public IHighlightEpubService HighlightEpubService { get; set; }
        public IInstanceService InstanceService { get; set; }

        public IEpubWebView WebView { get; set; }

        public ICoreView Container { get; set; }

        public ICoreView WebviewBackground { get; set; }

        public ICoreInfiniteProgressView ProgressView { get; set; }

        public IConfigManager ConfigManager { get; set; }

        public IRDPMessageModel MessageModel { get; set; }

        public IEpubContent Content { get; private set; }

        public IEpubChapter Chapter { get; private set; }

        public IEpubSettingsModel Settings { get; set; }
        public IEditionModel Edition { get; set; }

        /// <summary>
        /// One-shot handoff of the injected HTML from PrepareContent to Load. Unload replaces it so
        /// the next Load waits for the next chapter. After Dispose it is null, and PrepareContent
        /// and Load then return at once.
        /// </summary>
        TaskCompletionSource<string> ContentTask { get; set; }

        public event OnNavigatePage OnNavigatePage;
        public event OnNavigateChapter OnNavigateChapter;
        public event OnVisualChange OnVisualChange;

        
        public string Host { get; set; }
        public string CurrentUri { get; set; }
        public int SessionId { get; set; }
        /// <summary>
        /// -1 means no chapter is assigned. Prepare compares content.Index against this value to
        /// drop content for a chapter other than the one PrePrepare chose.
        /// </summary>
        public int CurrentIndex { get; set; }
        public int TotalIndex { get; set; }
        /// <summary>
        /// Whole-number position in the chapter, 0 to 100, derived from the page counters; this is
        /// the value saved by RegisterChapterRead.
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// Set once the HTML has been handed to the web view; page updates arriving before then are
        /// ignored.
        /// </summary>
        public bool Loaded { get; set; }
        /// <summary>
        /// Set only when the web view reports the end of loading; UpdateVisuals skips its scripts
        /// until then.
        /// </summary>
        public bool WebViewLoaded { get; set; }
        public ICoreView View => Container;

        /// <summary>
        /// Pages currently reported as visible; changed only inside NotifyPageStatus while the
        /// semaphore is held.
        /// </summary>
        public List<IPageModel> ActivePages { get; }
        readonly SemaphoreSlim _pageSemaphoreSlim = new SemaphoreSlim(1);
        
        /// <summary>
        /// Rolling window of the last five or fewer per-page reading times in minutes, averaged by
        /// EstimateReadingTime.
        /// </summary>
        List<float> PreviousTimers { get; } = new List<float>();


        /// <summary>
        /// Gates UpdateReadingHistory, so history is only written while the view is on screen.
        /// </summary>
        bool ViewIsFocus;
        /// <summary>
        /// Measures time spent on the current page; restarted after each estimate and reset on a
        /// chapter change.
        /// </summary>
        Stopwatch ReadingTrack { get; set; }

        public EpubChapterViewController(IEpubService epubService, IDeviceInfo deviceInfo, ICoreView container, ICoreView webviewBackground, IEpubWebView webview, ICoreInfiniteProgressView infiniteProgress, IRDPMessageModel messageModel, IHighlightEpubService highlightEpubService, IConfigManager configManager, IInstanceService instanceService)
        {
            EpubService = epubService;
            DeviceInfo = deviceInfo;
            WebView = webview;
            WebviewBackground = webviewBackground;
            Container = container;
            ProgressView = infiniteProgress;
            MessageModel = messageModel;
            HighlightEpubService = highlightEpubService;
            ConfigManager = configManager;
            InstanceService = instanceService;
            ActivePages = new List<IPageModel>();
            WebView.EndLoad += WebView_EndLoad;
            webview.NewHighlight += Webview_NewHighlight;

            
            WebView.ReadingProgressUpdated += WebView_ReadingProgressUpdated;
            WebView.ActivePagesUpdated += ActivePagesUpdated;

            Container.ListenSizeUpdate += SetupProgressView;
            Container.AddSubView(WebView.View);
            Container.AddSubView(WebviewBackground);
            Container.AddSubView(ProgressView);
            WebView.View.Rect = WebView.View.FullRect();
            WebviewBackground.Rect = WebviewBackground.FullRect();
            // The web view starts nearly transparent, and WebView_EndLoad fades it in once content
            // is ready.
            WebView.View.Alpha = 0.1f;
            // With -1 here, the first PrePrepare with any non-negative index counts as a chapter
            // change and resets the view state.
            CurrentIndex = -1;
            // Not awaited because a constructor cannot await. It loads Settings and colours the
            // native views; the scripts are skipped because WebViewLoaded is still false.
            LoadCurrentStyle();
            SubscribeMessages();
            ReadingTrack = new Stopwatch();
            // An initial task so that Prepare and Load work before any Unload has run.
            ContentTask = new TaskCompletionSource<string>();


        }

        /// <summary>
        /// Tags a selection highlight made in the web view with the current chapter and edition
        /// before persisting it.
        /// </summary>
        async void Webview_NewHighlight(IHighlightEpubModel model)
        {
            model.ChapterIndex = CurrentIndex;
            model.EditionFk = Edition.Id;
            await model.Update().ConfigureAwait(false);
        }


        /// <summary>
        /// Turns the web view's visible page labels into page models, then reports them as a diff
        /// against ActivePages.
        /// </summary>
        void ActivePagesUpdated(List<string> list)
        {

            if (!Loaded)
                return;
            var pageModels = new List<IPageModel>();
            foreach(var pageLabel in list)
            {
                var model = InstanceService.Resolve<IPageModel>();
                model.SectionName = Chapter?.Title;
                // Chapter indices are 0-based here, so SectionId is 1-based.
                model.SectionId = CurrentIndex + 1;
                model.PageLabel = pageLabel;
                // The label must parse as an integer; for example, label "3" gives OrderIndex "4".
                // int.Parse throws on a non-numeric label.
                model.OrderIndex = (int.Parse(pageLabel) + 1).ToString();
                model.EditionFK = Edition.Id;
                pageModels.Add(model);
            }
            NotifyPageStatus(pageModels);
            

        }


        /// <summary>
        /// Diffs the new visible pages against ActivePages and sends messages only for the changes.
        /// </summary>
        async void NotifyPageStatus(List<IPageModel> models)
        {
            // Calls are fire-and-forget from several places, so the semaphore stops two diffs from
            // reading and changing ActivePages at the same time.
            await _pageSemaphoreSlim.WaitAsync();
            // Appended means new but not yet active, and removed means active but no longer
            // reported. For example, active {3,4} and new {4,5} append 5, remove 3, and send
            // nothing for 4.
            var appended = models.FindAll(model => ActivePages.Find(pageModel => PageEqual(pageModel, model)) == null);
            var removed = ActivePages.FindAll(model => models.Find(pageModel => PageEqual(model, pageModel)) == null);
            appended.ForEach(model =>
            {
                // Each newly visible page sends two messages: a first-append message followed by a
                // page change.
                var pageAppended = InstanceService.Resolve<IRDPMessageInteraction>();
                pageAppended.Type = IXVELIOMessageType.FirstPageAppend;
                pageAppended.Data = model;
                pageAppended.Send();

                var pageChanged = InstanceService.Resolve<IRDPMessageInteraction>();
                pageChanged.Type = IXVELIOMessageType.PageChange;
                pageChanged.Data = model;
                pageChanged.Send();
                ActivePages.Add(model);
            });
            removed.ForEach(model =>
            {
                var pageRemoved = InstanceService.Resolve<IRDPMessageInteraction>();
                pageRemoved.Type = IXVELIOMessageType.PageRemove;
                pageRemoved.Data = model;
                pageRemoved.Send();
                ActivePages.Remove(model);
            });
            _pageSemaphoreSlim.Release();

        }

        /// <summary>
        /// Identity is edition, section and label joined with dots; OrderIndex and SectionName play
        /// no part.
        /// </summary>
        bool PageEqual(IPageModel page1, IPageModel page2)
        {
            return $"{page1.EditionFK}.{page1.SectionId}.{page1.PageLabel}".Equals($"{page2.EditionFK}.{page2.SectionId}.{page2.PageLabel}");
        }
        /// <summary>
        /// Records history before restarting the stopwatch, so time spent off screen is not counted
        /// as reading.
        /// </summary>
        public Task ViewDidAppear()
        {
            ViewIsFocus = true;
            UpdateReadingHistory();
            ReadingTrack?.Start();
            return Task.CompletedTask;
        }

        public Task ViewDidDisappear()
        {
            ViewIsFocus = false;
            ReadingTrack?.Stop();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches the handler, unsubscribes and clears the model, so a second call does nothing
        /// through the null checks.
        /// </summary>
        void UnsubscribeMessages()
        {
            if (MessageModel != null)
                MessageModel.NewMessage -= NewModelUpdated;
            MessageModel?.UnSubscribe();
            MessageModel = null;
        }

        void SubscribeMessages()
        {
            MessageModel.NewMessage += NewModelUpdated;
            MessageModel.Subscribe();
        }

        /// <summary>
        /// A settings message replaces Settings and restyles the view. A highlight message counts
        /// only for the chapter shown here, and an insert reloads every highlight of the chapter.
        /// </summary>
        async void NewModelUpdated(object o)
        {
            var message = o as IRDPMessageModel;
            if(message?.Model is IEpubSettingsModel settings)
            {
                Settings = settings;
                await UpdateVisuals();
            }
            if (!(message?.Model is IHighlightEpubModel highlightModel))
                return;
            if (highlightModel.ChapterIndex != CurrentIndex)
                return;
            switch (message.Type)
            {
                case MessageModelType.Inserted:
                    await PrepareHighlights();
                    break;
            }
        }

        /// <summary>
        /// Colour, font size and font family scripts run only after the web view has loaded. The
        /// native background colours are set in every case, then listeners receive both colours.
        /// </summary>
        async Task UpdateVisuals()
        {
            if (WebViewLoaded && WebView != null)
            {
                await WebView.ExecuteScript(Settings.GetScriptForColorStyle());
                await WebView.ExecuteScript(Settings.GetScriptForFontLevel());
                await WebView.ExecuteScript(Settings.GetScriptForFontFamily());
            }
            var fontColor = Settings.GetFontColorForColorStyle();
            var backgroundColor = Settings.GetBackgroundColorForColorStyle();

            WebviewBackground?.SetBackgroundColor(backgroundColor);
            WebView?.View?.SetBackgroundColor(backgroundColor);
            // An exact string comparison, so only this exact spelling selects the dark spinner
            // style.
            if (backgroundColor == "#FFFFFF")
                ProgressView?.SetDarkStyle();
            else
                ProgressView?.SetLightStyle();
            
            OnVisualChange?.Invoke(fontColor, backgroundColor);
        }

        /// <summary>
        /// Waits until all three views are ready, and makes the web view nearly transparent again
        /// so the new chapter fades in.
        /// </summary>
        async Task LoadHtml(string html, string baseUri, float percent)
        {
            await Container.PrepareView;
            await WebviewBackground.PrepareView;
            await WebView.View.PrepareView;

            WebView.View.Alpha = 0.1f;
            WebView.LoadData(html, baseUri, percent);
        }

        /// <summary>
        /// Runs once the web view finishes loading. Styles are applied now because earlier
        /// UpdateVisuals calls skipped the scripts.
        /// </summary>
        async void WebView_EndLoad()
        {
            WebViewLoaded = true;
            await LoadCurrentStyle();            
            ProgressView.Alpha = 0.1f;
            ProgressView.Hidden(true);
            var animation = InstanceService.Resolve<ICoreViewAnimation>();
            animation.Type = CoreViewAnimationType.Alpha;
            animation.FloatValue = 1f;

            var backgroundAnimation = InstanceService.Resolve<ICoreViewAnimation>();
            backgroundAnimation.Type = CoreViewAnimationType.Alpha;
            // The content fades to full opacity over 0.4, while the background fades to 0.1 over
            // 0.6, which reveals the page.
            WebView.View.ApplyAnimation(animation, 0.4f, 0);
            backgroundAnimation.FloatValue = 0.1f;
            await WebView.ExecuteScript("HorizontalAndroid()");
            WebviewBackground.ApplyAnimation(backgroundAnimation, 0.6f, 0);
            await WebView.ExecuteScript("wrappingSentencesWithinPTags()");
            await WebView.ExecuteScript("sliceEpub();");

            // Highlights are restored only after these page scripts have run on the loaded
            // document.
            await PrepareHighlights();

            await SetupSelect();
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            // tempAnchor holds an anchor requested before loading finished. If it is null,
            // ShowChapter just stores null again and nothing navigates.
            await ShowChapter(tempAnchor);
            tempAnchor = null;

        }

        /// <summary>
        /// For example, 10 pages with onPage 2 gives Percent 20 and page text "3/10". Chapter
        /// history is saved on every page turn, and the method always returns true.
        /// </summary>
        bool WebView_ReadingProgressUpdated(int numberOfPages, int onPage)
        {
            Percent = (int)(((float)onPage / (float)numberOfPages) * 100);
            var page = $"{onPage + 1}/{numberOfPages}";
            var remainTime = EstimateReadingTime(onPage, numberOfPages);
            var chapter = Chapter?.Title ?? "";
            var chapterPage = $"{CurrentIndex + 1}/{TotalIndex}";
            UpdateReadingHistory();
            OnNavigatePage?.Invoke(remainTime, page);
            OnNavigateChapter?.Invoke(chapter, chapterPage);
            return true;
        }


        /// <summary>
        /// Takes the minutes since the last page change, averages them over up to five recent
        /// pages, and multiplies by the pages left, counting the current page.
        /// </summary>
        string EstimateReadingTime(int onPage = 0, int totalPages = 0)
        {
            string result = "";
            float currentTimer = ReadingTrack.ElapsedMilliseconds / 1000f / 60f;
            PreviousTimers.Add(currentTimer);
            if (PreviousTimers.Count > 5)
                PreviousTimers.RemoveAt(0);
            float totalSum = 0;
            foreach (float timer in PreviousTimers)
                totalSum += timer;

            currentTimer = totalSum / (float) PreviousTimers.Count;

            int remainPages = totalPages - onPage;
            // For example, an average of 0.5 minutes with 10 pages and onPage 2 gives 8 pages and
            // 4 minutes. Banker's rounding turns 2.5 into 2.
            var totalMinutes = (int) Math.Round(currentTimer * remainPages, MidpointRounding.ToEven);

            if(totalMinutes <= 0)
                result = "Tempo de leitura restante: menos de um minuto.";
            else if (totalMinutes == 1)
                result = "Tempo de leitura restante: 1 minuto.";
            else if(totalMinutes < 60)
            {
                result = $"Tempo de leitura restante: {totalMinutes} minutos.";                
            }
            else
            {
                // For example, 125 minutes gives 2 horas e 5 minutos.
                var remainHours = totalMinutes / 60;
                var remainMinutes = totalMinutes % 60;
                var hours = remainHours == 1 ? "hora" : "horas";
                var minutes = remainMinutes == 1 ? "minuto" : "minutos";
                result = $"Tempo de leitura restante: {remainHours} {hours} e {remainMinutes} {minutes}.";
            }
            

            // The stopwatch restarts so the next call measures only the next page.
            ReadingTrack.Restart();
            return result;
        }

       

       

        /// <summary>
        /// Settings are fetched from the service only when none are set yet, for example before any
        /// settings message has arrived.
        /// </summary>
        public async Task LoadCurrentStyle()
        {
            if (Settings == null)
                Settings = await EpubService.Settings();
            await UpdateVisuals();
        }



        void UpdateReadingHistory()
        {
            if (!ViewIsFocus)
                return;
            // The focused chapter and how far into it, where the reader reopens next time.
            EpubService.RegisterChapterRead(Edition, Chapter, Percent);
        }

        /// <summary>
        /// Injects the stylesheet and scripts by replacing "&lt;/head&gt;". Every occurrence is
        /// replaced, and HTML without that tag is returned unchanged.
        /// </summary>
        async Task<string> InjectApisJS(string html)
        {
            var cssTag = "<link rel=\"stylesheet\" type=\"text/css\" href=\"/Style.css\"/>";

            var selectionEnabled = await ConfigManager.GetValue<bool>(ConfigType.SelectionEnabled, true);
            var disableSelectionTag = "";
            // The extra stylesheet is added only when the selection setting is off.
            if (!selectionEnabled)
                disableSelectionTag = "<link rel=\"stylesheet\" type=\"text/css\" href=\"/DisableSelection.css\"/>";

            var bridgeJsTag = "<script type=\"text/javascript\" src=\"/Bridge.js\"></script>\n";
            var epubPageViewTag = "<script type=\"text/javascript\" src=\"/EpubPageView.js\"></script>\n";
            var rangyCoreTag = "<script type=\"text/javascript\" src=\"/rangy-core.js\"></script>\n";
            var rangyClassApplier = "<script type=\"text/javascript\" src=\"/rangy-classapplier.js\"></script>\n";
            var rangyHighlighter = "<script type=\"text/javascript\" src=\"/rangy-highlighter.js\"></script>\n";

            // The inline script defines the highlighter and the functions the native side calls.
            // loadPreparedHighlights removes all highlights before deserializing, so each call
            // replaces the whole set.
            var additionalJsTag = $"<script type=\"text/javascript\">\n var highlighter;\n\n var initialDoc;\n\n window.onload = function() {{\n rangy.init();\n\n highlighter = rangy.createHighlighter();\n\n var highlightClasses = [\"highlight-yellow\", \"highlight-green\", \"highlight-blue\", \"highlight-pink\", \"highlight-underline\"];" +
                            @"highlightClasses.forEach(function(hl) {highlighter.addClassApplier(rangy.createClassApplier(hl, {
 ignoreWhiteSpace: true, 
" +
                            "elementTagName: \"highlight\"," +
                            @"elementProperties: {
onclick: function() {
    var highlight = highlighter.getHighlightForElement(this);
    callHighlightURL(highlight);
}
}
}));

"+
                            @"});};

" +@"
 function highlightSelectedText(highlightClass) {
 var newHighlights = highlighter.highlightSelection(highlightClass);
return newHighlights[0].toJson();
}

"+@"
 function loadPreparedHighlights(serializedString) {" +
                            @"
	 highlighter.removeAllHighlights(); 
	highlighter.deserialize(serializedString);
}

"+ @"
 function deleteHighlightsWithId(highlightId) {
	 highlighter.deleteHighlightsWithId(highlightId);
 }"+
                            @"
 </script>";

            // Injeta os novos scripts na head da página
            var newHead = "\n" +
                          cssTag + "\n" +
                          disableSelectionTag + "\n" +
                          bridgeJsTag + "\n" +
                          epubPageViewTag + "\n" +
                          rangyCoreTag + "\n" +
                          rangyClassApplier + "\n" +
                          rangyHighlighter + "\n" +
                          additionalJsTag + "\n</head>";

            html = html.Replace("</head>", newHead);

            return html;
        
        }

        /// <summary>
        /// Builds one serialized string for every stored highlight of this chapter. For example, a
        /// highlight from 10 to 25 with id 7 and class c gives "type:textContent|10$25$7$c$". With
        /// no highlights nothing is sent, so the highlights already shown stay.
        /// </summary>
        async Task PrepareHighlights()
        {            
            var selectionEnabled = await ConfigManager.GetValue<bool>(ConfigType.SelectionEnabled, true);
            if (!selectionEnabled)
                return;
            var highlights = await HighlightEpubService.Models(Edition, CurrentIndex);
            if (highlights.Count < 1)
                return;
            var highlightsJSON = "type:textContent";
            foreach (var highlight in highlights)
                highlightsJSON = $"{highlightsJSON}|{highlight.StartPosition}${highlight.EndPosition}${highlight.HtmlId}${Settings.GetClassForHighlightColor(highlight.Color)}$";

            await WebView.ExecuteScript($"loadPreparedHighlights('{highlightsJSON}')");
        }

        async Task SetupSelect()
        {
        }

        /// <summary>
        /// An anchor waiting for the web view to finish loading; WebView_EndLoad consumes it and
        /// then clears it.
        /// </summary>
        string tempAnchor;

        /// <summary>
        /// State is reset only when the index changes. Calling it again for the same chapter only
        /// updates the counts and the spinner position.
        /// </summary>
        public Task PrePrepare(int currentIndex, int totalIndex)
        {
            if (CurrentIndex != currentIndex)
            {
                Loaded = false;
                WebViewLoaded = false;
                SessionId = DateTime.Now.GetHashCode();
                WebviewBackground.Alpha = 1;
                ProgressView.Alpha = 1;
                ProgressView.Hidden(false);
                Percent = 0;
                ReadingTrack.Reset();
            }
            CurrentIndex = currentIndex;
            TotalIndex = totalIndex;
            SetupProgressView();
            return Task.FromResult(0);
        }
        /// <summary>
        /// Content for any chapter other than the one PrePrepare chose is ignored.
        /// </summary>
        public async Task Prepare(string baseUri, IEpubContent content, IEpubChapter chapter)
        {
            if (CurrentIndex != content.Index)
                return;
            Host = baseUri;            
            Content = content;
            Chapter = chapter;
            Edition = content.Edition;
            await PrepareContent();
            
        }

        
        async Task PrepareContent()
        {
            // Kept in a local variable so the result goes to the task that was current when
            // reading began. A completed or missing task means the HTML is not read again.
            var contentSource = ContentTask;
            if (contentSource == null || contentSource.Task.IsCompleted)
                return;
            var contentTask = Content?.HtmlContent;
            if (contentTask == null)
            {
                ContentTask.SetResult("");
                return;
            }
            string html = "";
            using (var content = await contentTask.ConfigureAwait(false))
                if(content != null)
                    using(var streamRead = new StreamReader(content))
                        html = await streamRead.ReadToEndAsync().ConfigureAwait(false);
            html = await InjectApisJS(html);
            // TrySetResult does not throw if Dispose has already completed the task.
            contentSource.TrySetResult(html);
        }




        /// <summary>
        /// Places a square spinner of 44 scaled units, centred horizontally, with its top edge one
        /// spinner height above the vertical centre. For example, a 400×800 container with a scale
        /// of 1 gives X 178 and Y 356.
        /// </summary>
        void SetupProgressView()
        {
            var rect = Container.Rect;
            var y = rect.Height / 2 - DeviceInfo.AdjustDpi(44);
            var x = rect.Width / 2;
            rect.Width = DeviceInfo.AdjustDpi(44);
            rect.Height = DeviceInfo.AdjustDpi(44);
            rect.X = x - (rect.Width / 2);
            rect.Y = y;
            ProgressView.Rect = rect;
        }

        /// <summary>
        /// If the chapter is already loaded, this only moves to the given percent.
        /// </summary>
        public async Task Load(float percent = 0)
        {
            if (ContentTask == null)
                return;
            if (Loaded)
            {
                WebView.LoadAtPercent(percent, true);
                return;
            }
            WebviewBackground.Alpha = 1;

            ProgressView.Alpha = 1;
            ProgressView.Hidden(false);
            // The hash identifies the task awaited here. If Unload swapped it, or the content was
            // cleared during the await, the HTML is stale and is dropped.
            var session = ContentTask.GetHashCode();
            var html = await ContentTask.Task;

            if (session != ContentTask.GetHashCode() || Content == null)
                return;
            var baseUri = Host + "/" + Content.Uri;

            await LoadHtml(html, baseUri, percent);
            Loaded = true;

        }

        /// <summary>
        /// Navigation is deferred until the web view has loaded; an empty anchor is stored as
        /// pending.
        /// </summary>
        public async Task ShowChapter(string chapter)
        {
            if (!WebViewLoaded || string.IsNullOrEmpty(chapter))
            {
                tempAnchor = chapter;
                return;
            }
            await WebView.ShowChapter(chapter);
        }

        public void Unload()
        {
            // An empty list makes NotifyPageStatus send a remove message for every active page.
            // The call is not awaited.
            NotifyPageStatus(new List<IPageModel>());
            ContentTask = new TaskCompletionSource<string>();
            SessionId = -1;
            CurrentUri = null;
            CurrentIndex = -1;
            Percent = 0;
            if (WebView != null)
            {
                WebView.Unload();
                WebView.View.Alpha = 0.01f;
            }
            if (WebviewBackground != null)
                WebviewBackground.Alpha = 1;
            if(ProgressView != null)
            {
                ProgressView.Alpha = 1;
                ProgressView.Hidden(false);
            }
            Loaded = false;
            WebViewLoaded = false;
        }

        /// <summary>
        /// Unload runs first so page removals are sent while the views still exist. Completing
        /// ContentTask releases any caller still waiting on it.
        /// </summary>
        public void Dispose()
        {
            Unload();
            UnsubscribeMessages();
            WebView?.Dispose();
            WebView = null;
            Container?.Dispose();
            Container = null;
            WebviewBackground?.Dispose();
            WebviewBackground = null;
            ProgressView?.Dispose();
            ProgressView = null;
            Content = null;
            Settings = null;
            Edition = null;
            ContentTask?.TrySetResult(string.Empty);
            ContentTask = null;
            ReadingTrack?.Stop();
            ReadingTrack = null;
        }

    }
}
