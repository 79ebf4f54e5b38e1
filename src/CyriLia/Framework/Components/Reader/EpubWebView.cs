/*
 * Shows an EPUB chapter in the native paged WebView inside a container and connects it to
 * settings, highlights and reading progress. LoadData loads HTML and stores a target percent. The
 * first load-finished event sets ContentLoaded, which gates LoadAtPercent, NewModelUpdated and
 * ShowChapter; a chapter requested before then waits in pendingChapter and is shown at that point.
 * Highlights come from the activity's context menu: a color script runs, and its result is saved
 * with the current scroll percent. Dispose unhooks the menu, unloads the page, and disposes the
 * view, the message model and the container.
 */
using Android.Runtime;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.Highlight;
using CyriLia.Framework.Components.Primitive;
using CalnoTor;

namespace CyriLia.Framework.Components.Reader
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IEpubWebView))]
    public class EpubWebView : IEpubWebView
    {

        private EpubNativeWebView nativeView;
        private bool ContentLoaded;
        private Framework.Manager.Instance.IInstanceService InstanceService { get; set; }
        private IEpubService EpubService { get; set; }
        private IHighlightEpubService HighlightEpubService { get; set; }
        private Utilities.IDeviceInfo DeviceInfo { get; set; }
        private IConfigManager ConfigManager { get; set; }
        private IRDPMessageModel messageModel { get; set; }
        private bool canHighlight = true;
        public Action<CyriLia.Framework.Model.IHighlightEpubModel> NewHighlight { get; set; }

        public EpubWebView(Framework.Manager.Instance.IInstanceService instanceService, IEpubService epubService, IHighlightEpubService highlightEpubService, Utilities.IDeviceInfo deviceInfo, IRDPMessageModel messageModel, ICoreView container, IConfigManager configManager)
        {
            InstanceService = instanceService;
            EpubService = epubService;
            HighlightEpubService = highlightEpubService;
            DeviceInfo = deviceInfo;
            Container = container;
            ConfigManager = configManager;
            this.messageModel = messageModel;
            InitSetup();
        }

        /// <summary>
        /// Unhooks from the fragment that is active at dispose time. Unload runs before the native
        /// view is disposed because it loads empty data into that view.
        /// </summary>
        public void Dispose()
        {
            // remove context menu options
            if (Android.App.Application.Context is CyriLia.Framework.Interfaces.Android.Activity.IIxvelioApplication app)
            {
                if (app.ActiveFragment is Android.Activity.IIxvelioActivity activity)
                {
                    activity.OnMenuContext -= Reader_OnMenuContext;
                    activity.OnMenuContextSelected -= Reader_OnMenuContextSelected;
                }
            }
            Unload();
            messageModel?.Dispose();
            messageModel = null;
            nativeView?.Dispose();
            nativeView = null;
            Container?.Dispose();
            Container = null;
        }

        public ICoreView View => this.Container;
        ICoreView Container { get; set; }
        void InitSetup()
        {
            // Built on the application context. The handlers are combined onto the client's
            // delegates through the native view's properties.
            nativeView = new EpubNativeWebView(Android.App.Application.Context, DeviceInfo, InstanceService);
            nativeView.OnHighlightRequest += NativeView_OnHighlightRequest;
            nativeView.OnPageView += OnHPageView;
            nativeView.OnLoadFinished += NativeView_OnLoadFinished;
            // Not awaited, so canHighlight stays true until the config arrives.
            ConfigSetup();
            // Fills the container in both directions.
            Container.NativeView<ViewGroup>().AddView(nativeView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            if (Android.App.Application.Context is CyriLia.Framework.Interfaces.Android.Activity.IIxvelioApplication app)
            {
                if (app.ActiveFragment is Android.Activity.IIxvelioActivity activity)
                {
                    activity.OnMenuContext += Reader_OnMenuContext;
                    activity.OnMenuContextSelected += Reader_OnMenuContextSelected;
                }
            }
            Subscribe();
        }

        /// <summary>
        /// Chapter id asked for before the content finished loading. Only the latest request is
        /// kept.
        /// </summary>
        private string pendingChapter;
        /// <summary>
        /// Only the first finish after a load counts, until Unload resets ContentLoaded. Any
        /// pending chapter is then shown and cleared.
        /// </summary>
        private async void NativeView_OnLoadFinished()
        {
            if (ContentLoaded) return;
            ContentLoaded = true;
            if (string.IsNullOrEmpty(pendingChapter))
                return;
            await ShowChapter(pendingChapter);
            pendingChapter = null;
        }

        /// <summary>
        /// A missing config leaves highlighting enabled.
        /// </summary>
        private async void ConfigSetup()
        {
            var model = await ConfigManager.GetConfig(ConfigType.Reader_Can_Highlight);
            if (model != null)
            {
                canHighlight = model.ValueAsBool;
            }
        }

        private void OnHPageView(List<string> list)
        {
            ActivePagesUpdated?.Invoke(list);
        }

        /// <summary>
        /// Assigning replaces the client's whole delegate, including the handlers added here and
        /// inside the native view, while += keeps them. The set is ignored when there is no native
        /// view.
        /// </summary>
        public Action EndLoad { get => nativeView?.OnLoadFinished; set { if (nativeView == null) return; nativeView.OnLoadFinished = value; } }

        public Action<List<string>> ActivePagesUpdated { get; set; }

        /// <summary>
        /// Receives (total pages, current page) from the native view.
        /// </summary>
        public Func<int, int, bool> ReadingProgressUpdated { get => nativeView.ReadingProgressUpdated; set => nativeView.ReadingProgressUpdated = value; }

        /// <summary>
        /// Percent passed to the last LoadData, which EpubWebView_EndLoad scrolls to.
        /// </summary>
        public float PercentLoad { get; set; }
        public Task<string> ExecuteScript(string script)
        {
            return nativeView.ExecJS(script);
        }
        /// <summary>
        /// Waits 500 ms, moves to PercentLoad, then runs EndLoad. It does nothing when the view is
        /// hidden or the content is not loaded.
        /// </summary>
        async void EpubWebView_EndLoad()
        {
            if (!nativeView.IsShown || !ContentLoaded)
                return;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            LoadAtPercent(PercentLoad, true);
            EndLoad?.Invoke();
        }
        /// <summary>
        /// The native view's ScrollTo and ScrollBy read these flags and zero the disabled axis.
        /// </summary>
        public void SetHorizontalNavigationSettings()
        {
            nativeView.HorizontalScrollBarEnabled = true;
            nativeView.VerticalScrollBarEnabled = false;
        }
        public void SetVerticalNavigationSettings()
        {
            nativeView.HorizontalScrollBarEnabled = false;
            nativeView.VerticalScrollBarEnabled = true;
        }
        /// <summary>
        /// Acts only while the reader view has focus. It inflates the menu, hides every item, then
        /// shows highlight only if canHighlight is true.
        /// </summary>
        private void Reader_OnMenuContext(IMenu menu, MenuInflater inflater)
        {
            if (!nativeView.IsFocused) return;
            inflater.Inflate(Resource.Layout.WebviewContextMenu, menu);
            for (int i = 0; i < menu.Size(); i++)
            {
                menu.GetItem(i).SetVisible(false);
            }
            menu.FindItem(Resource.Id.highlight).SetVisible(canHighlight);
        }

        /// <summary>
        /// obj is the text after :// in a highlight URL. Its model is opened in the highlight
        /// editor.
        /// </summary>
        private async void NativeView_OnHighlightRequest(string obj)
        {
            var highlight = await HighlightEpubService.Model(obj);
            var highlightEditor = InstanceService.Resolve<IHighlightEditModal>();
            highlightEditor.Setup(highlight);
            highlightEditor.Show();
        }

        private void Subscribe()
        {
            messageModel.NewMessage += NewModelUpdated;
            messageModel.Subscribe();
        }

        /// <summary>
        /// On a settings message, waits one second for the page to lay out again. It then reports
        /// progress again if the view still exists, has focus and has content.
        /// </summary>
        private async void NewModelUpdated(object o)
        {
            if (o is IRDPMessageModel message && message.Model is CyriLia.Framework.Model.IEpubSettingsModel settings)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                if (nativeView == null || !nativeView.IsFocused || !ContentLoaded) return;
                this.nativeView.DispatchReadingProgressUpdated();
            }
        }

        private async void Reader_OnMenuContextSelected(IMenuItem obj)
        {
            // Handles only the highlight item on a focused view. Any exception below ends the
            // handler without creating a highlight.
            if (obj.ItemId != Resource.Id.highlight || !nativeView.IsFocused) return;

            try
            {
                var settings = await EpubService.Settings();
                var pickHighlightColorScript = await this.ExecuteScript(settings.GetScriptForHighlightColor() ?? "");
                var horizontal = nativeView.HorizontalScrollRange();
                // Scroll position as a percent of the range: ScrollX 2000 out of 8000 gives 25.
                var percent = ((nativeView.ScrollX * 100) / (float)horizontal);
                // EvaluateJavascript returns the value JSON-encoded, and this step yields the
                // plain string.
                pickHighlightColorScript = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(pickHighlightColorScript);
                var hightlight = await HighlightEpubService.Create(pickHighlightColorScript, percent);
                NewHighlight?.Invoke(hightlight);
                return;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The percent is only stored here and is applied later by LoadAtPercent. baseDirectory is
        /// used to resolve relative links and resources.
        /// </summary>
        public void LoadData(string html, string baseDirectory = null, float percent = 0f)
        {
            PercentLoad = percent;
            this.nativeView.LoadDataWithBaseURL(baseDirectory, html, "text/html", "UTF-8", null);
        }

        /// <summary>
        /// Jumps to the page nearest the percent and reports progress. With a range of 10800 and a
        /// width of 1080, totalPages is 10. 34% gives 3.4, so page 3 and ScrollTo 3240; 25% gives
        /// 2.5, which rounds away from zero to 3. It needs loaded content and a measured width.
        /// </summary>
        public void LoadAtPercent(float thePercent, bool animated = false)
        {
            if (this.nativeView == null || !ContentLoaded || nativeView.Width == 0) return;
            try
            {
                int horizontal = nativeView.HorizontalScrollRange();
                int totalPages = horizontal / nativeView.Width;
                double pageToShow = Math.Round((thePercent / 100) * totalPages, MidpointRounding.AwayFromZero);
                nativeView.ScrollTo(Convert.ToInt32(pageToShow * nativeView.Width), 0);
                this.nativeView.DispatchReadingProgressUpdated();
            }
            catch (FormatException e)
            {
            }
        }



        /// <summary>
        /// Loading an empty document clears the page. ContentLoaded stays false until the next load
        /// finishes.
        /// </summary>
        public void Unload()
        {
            if (nativeView == null)
                return;
            ContentLoaded = false;
            pendingChapter = null;
            this.nativeView.LoadDataWithBaseURL(null, string.Empty, "text/html", "UTF-8", null);
        }
        /// <summary>
        /// Values from the last ChangePageStatus; nothing is recomputed here.
        /// </summary>
        public int TotalPages()
        {
            return this.nativeView.maxPag;
        }
        public int CurrentPage()
        {
            return this.nativeView.paginaAtual;
        }

        /// <summary>
        /// Before the content loads, the chapter is queued. Otherwise the script gets the element's
        /// left edge in the document (viewport x plus scrollX) and multiplies it by
        /// devicePixelRatio to match native scroll pixels. The view then snaps to that page.
        /// </summary>
        public async Task ShowChapter(string chapter)
        {
            if (!ContentLoaded)
            {
                this.pendingChapter = chapter;
                return;
            }
            // Backslashes are doubled before quotes are escaped, so the id stays inside the
            // single-quoted string.
            string script = "(document.getElementById('" + (chapter ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "').getBoundingClientRect().x + scrollX)*window.devicePixelRatio";
            var val = await ExecuteScript(script);
            double thePoint = 0;
            try
            {
                thePoint = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // A result that does not parse as a number, such as when no element has that id,
                // leaves the view where it is.
                return;
            }
            nativeView.AnimateScrollToX((int)Math.Round(thePoint));
        }



    }
}
