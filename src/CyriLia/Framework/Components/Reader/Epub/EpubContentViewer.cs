/*
 * Runs an EPUB reader screen: a paging navigation view shows one chapter controller per content
 * item, framed by a top bar (chapter title, chapter progress) and a bottom bar (reading-time text,
 * page progress). Chapter pages load their resources from a local HTTP server, whose
 * ResolveContent callback is answered here from the EPUB service, falling back to embedded
 * assembly resources. The navigation component drives the page lifecycle through callbacks:
 * ViewFromIndex hands out a pooled or new controller, WillUseView fills it with content, FocusView
 * makes it current and routes its events to the bars, and DiscartView unloads it back to the pool.
 * Setup must run before InitViewer, because Edition, the bars and the view layout all depend on
 * the ReaderViewModel it stores. The shared percentLoad field carries a reading position into the
 * next FocusView load and is then reset to 0.
 */
using Android.Util;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using static Android.Views.ViewGroup;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.ViewModels;
using LanroRel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VersOne.Epub;

namespace CyriLia.Framework.Components.Reader.Epub
{
	[IxvelioModuleAttributeIoC(SpecificType = typeof(IEpubContentViewer))]
	public class EpubContentViewer : IEpubContentViewer 
	{
		
		/// <summary>
		/// Reads through ReaderViewModel, which the constructor never sets, so this throws until
		/// Setup has run.
		/// </summary>
		public IEditionModel Edition { get { return ReaderViewModel.Edition; } }
		IPageNavigation<ICoreViewController> PageNavigation { get; set; }
		IEpubService EpubService { get; set; }
		IDeviceInfo DeviceInfo { get; set; }
		INativeHttpServer HttpServer { get; set; }
		IInstanceService InstanceService { get; set; }
		public InterfaceOrientation Orientation { get; set; }
		IRDPMessageModel MessageModel { get; set; }
		IRDPMessageInteraction InteractionMessage { get; set; }
		IReaderViewModel ReaderViewModel { get; set; }
		IGlobalInstances GlobalInstances { get; set; }
		IEpubSettingsModel EpubSettings { get; set; }

		/// <summary>
		/// Created with a count of 1, so resource requests from the local server reach
		/// EpubService.Resource one at a time.
		/// </summary>
		SemaphoreSlim semaphoreResolveContent;

		/// <summary>
		/// Every controller ever resolved by ViewFromIndex, kept so Dispose can reach them all.
		/// </summary>
		HashSet<IEpubChapterViewController> AllPages { get; set; }
		/// <summary>
		/// Pool of unloaded controllers that ViewFromIndex reuses; a pooled controller is also
		/// listed in AllPages.
		/// </summary>
		HashSet<IEpubChapterViewController> PagesAvailable { get; set; }
		IEpubChapterViewController CurrentChapter { get; set; }
		/// <summary>
		/// Content index of the focused chapter; FocusView compares the next index against it to
		/// detect backward moves.
		/// </summary>
		int CurrentIndex { get; set; }
		public void TrackCurrentPage()
		{
		}
		public ICorePoint LeftAndTopMargin { get; set; }
		public ICorePoint RightAndBottomMargion { get; set; }
		public ICoreView View { get { return PageNavigation?.View; } }
		public ICoreView TopBarContainer { get; set; }
		public ICoreView BottomBarContainer { get; set; }
		public ICoreLabel ReadingTrack { get; set; }
		public ICoreLabel ChapterTitle { get; set; }
		public ICoreLabel ChapterProgress { get; set; }
		public ICoreLabel PageProgress { get; set; }
		public bool DisabledSlideMenu { get; set; }
		public EpubContentViewer(IPageNavigation<ICoreViewController> pageNavigation, IDeviceInfo deviceInfo, INativeHttpServer server, IEpubService epubService, IRDPMessageModel messageModel, IRDPMessageInteraction messageInteraction, IGlobalInstances globalInstances, IInstanceService instanceService)
		{
			InstanceService = instanceService;

			PageNavigation = pageNavigation;
			PageNavigation.View.Name = "EpubContentViewer";
			PageNavigation.View.ClipsToBounds = false;

			EpubService = epubService;
			DeviceInfo = deviceInfo;
			GlobalInstances = globalInstances;
			MessageModel = messageModel;
			InteractionMessage = messageInteraction;
			Orientation = DeviceInfo.InterfaceOrientation;

			HttpServer = server;
			HttpServer.ResolveContent += HttpServer_ResolveContent;
			semaphoreResolveContent = new SemaphoreSlim(1);
			
			AllPages = new HashSet<IEpubChapterViewController>();
			PagesAvailable = new HashSet<IEpubChapterViewController>();
			LeftAndTopMargin = InstanceService.Resolve<ICorePoint>();
			RightAndBottomMargion = InstanceService.Resolve<ICorePoint>();
			// Registered weakly so other components can find the active reader; Dispose removes
			// the registration.
			GlobalInstances.SetWeak<IReaderViewer>(this);
			SetupDelegates();
		}
		void SetupDelegates()
		{
			MessageModel.NewMessage += MessageModel_NewMessage;
			MessageModel.Subscribe();
			InteractionMessage.NewMessage += InteractionMessage_NewMessage;
			InteractionMessage.Subscribe();
			PageNavigation.WillUseView += PageNavigation_WillUseView;
			PageNavigation.DiscartView += PageNavigation_DiscartView;
			PageNavigation.FocusView += PageNavigation_FocusView;
			PageNavigation.ViewFromIndex += PageNavigation_ViewFromIndex;
			PageNavigation.ViewDidDisappear += PageNavigation_ViewDidDisappear;
			PageNavigation.ViewDidAppear += PageNavigation_ViewDidAppear;
		}
		/// <summary>
		/// Releases page controllers first, then message subscriptions, navigation and server, and
		/// finally the bars and the global registration.
		/// </summary>
		public void Dispose()
		{
			AllPages.ToList().ForEach(item => { item.Dispose(); });
			AllPages.Clear();

			PagesAvailable.ToList().ForEach(item => { item.Dispose(); });
			PagesAvailable.Clear();

			MessageModel?.UnSubscribe();
			MessageModel?.Dispose();
			MessageModel = null;

			InteractionMessage?.UnSubscribe();
			InteractionMessage = null;

			PageNavigation?.Dispose();
			PageNavigation = null;

			if (HttpServer != null)
			{
				// Assigning null detaches every ResolveContent handler, so the server can no
				// longer call back into this disposed viewer.
				HttpServer.ResolveContent = null;
			}
			HttpServer?.Dispose();
			HttpServer = null;

			TopBarContainer?.RemoveFromSuperView();
			TopBarContainer?.Dispose();
			TopBarContainer = null;

			BottomBarContainer?.RemoveFromSuperView();
			BottomBarContainer?.Dispose();
			BottomBarContainer = null;

			GlobalInstances.Remove<IReaderViewer>();
		}
		/// <summary>
		/// Serves a local server request: a leading slash is removed once, so "/OEBPS/ch1.xhtml"
		/// becomes "OEBPS/ch1.xhtml", the EPUB service is asked for that path, and a null stream
		/// falls back to an assembly resource of the same name. Any exception, including a null
		/// ReaderViewModel before Setup, is swallowed and yields null.
		/// </summary>
		async Task<System.IO.Stream> HttpServer_ResolveContent(string arg)
		{
			System.IO.Stream result = null;
			if (arg.IndexOf("/", StringComparison.Ordinal) == 0)
				arg = arg.Substring(1, arg.Length - 1);

			try
			{
				await semaphoreResolveContent.WaitAsync();
				var stream = await EpubService.Resource(ReaderViewModel.Edition, arg);
				result = stream ?? AssembliesUtility.Resource(arg);
			}
			catch (Exception)
			{

			}
			finally
			{
				semaphoreResolveContent.Release();
			}


			return result;
		}
		async void InteractionMessage_NewMessage(object o)
		{
			var message = o as IRDPMessageInteraction;
			// A link tapped in a chapter (AttemptLinkEpub) carries the same [path, noAnimated] as ShowPage.
			if (message == null || message.Type != IXVELIOMessageType.ShowPage && message.Type != IXVELIOMessageType.AttemptLinkEpub)
				return;

			// Data is expected as [path, flag]; the flag is optional and defaults to false.
			var components = message.Data as string[];
			if (components == null || components.Length == 0)
				return;

			var pageUri = components[0];

			var noAnimated = false;
			if (components.Length > 1)
				noAnimated = Convert.ToBoolean(components[1]);

			await ShowPageId(pageUri, noAnimated);
		}
		/// <summary>
		/// Only messages carrying an IEpubSettingsModel are handled; the settings are kept and the
		/// bars recolored at once.
		/// </summary>
		void MessageModel_NewMessage(object o)
		{
			if (!(o is IRDPMessageModel message && message.Model is IEpubSettingsModel epubSettings))
				return;

			EpubSettings = epubSettings;
			UpdateVisuals();
		}
		/// <summary>
		/// Needs EpubSettings and the four bar labels to exist, so it only works after Setup and a
		/// settings load.
		/// </summary>
		void UpdateVisuals()
		{
			var fontColor = EpubSettings.GetFontColorForColorStyle();
			var backgroundColor = EpubSettings.GetBackgroundColorForColorStyle();

			EpubViewController_OnVisualChange(fontColor, backgroundColor);
		}
		/// <summary>
		/// Returns false for any other controller type, telling the navigation component this
		/// viewer did not handle the view.
		/// </summary>
		bool PageNavigation_DiscartView(ICoreViewController viewController)
		{
			if (!(viewController is IEpubChapterViewController epubViewController))
				return false;

			epubViewController.Unload();

			epubViewController.View?.RemoveFromSuperView();

			// The unloaded controller goes back to the pool for ViewFromIndex to reuse.
			PagesAvailable.Add(epubViewController);
			return true;
		}
		async Task<bool> PageNavigation_WillUseView(ICoreViewController viewController, int page)
		{
			if (!(viewController is IEpubChapterViewController epubViewController))
				return false;

			await PreparePage(epubViewController, page);

			return true;
		}
		/// <summary>
		/// Looks up content by its Index property rather than its list position, then the chapter
		/// whose Uri contains that content's Uri; chapter may be null and is passed on as is.
		/// Returns without preparing once HttpServer is null after Dispose.
		/// </summary>
		async Task PreparePage(IEpubChapterViewController page, int contentIndex)
		{
			if (HttpServer == null)
				return;

			var contents = await EpubService.Contents(Edition);
			var content = contents?.Find(c => c.Index == contentIndex);
			if (content == null)
				return;

            var chapters = await EpubService.Chapters(Edition);
            var chapter = chapters.Find(c => c.Uri?.Contains(content.Uri) ?? false);

            await page.PrePrepare(content.Index, contents.Count);
			await page.Prepare($"http://localhost:{HttpServer.Port}", content, chapter).ConfigureAwait(false);
		}
		async Task<bool> PageNavigation_FocusView(ICoreViewController viewController)
		{
			if (!(viewController is IEpubChapterViewController epubViewController))
				return false;

			// Moving backward opens the earlier chapter at its end: going from index 5 to 4 loads
			// it at 100.
			if (epubViewController.CurrentIndex < CurrentIndex)
				percentLoad = 100f;

			CurrentIndex = epubViewController.CurrentIndex;

			// Event handlers move from the old chapter to the new one, so only the focused chapter
			// updates the bars.
			if (CurrentChapter != epubViewController)
			{
				if (CurrentChapter != null)
				{
					CurrentChapter.OnNavigatePage -= EpubViewController_OnNavigatePage;
					CurrentChapter.OnNavigateChapter -= EpubViewController_OnNavigateChapter;
					CurrentChapter.OnVisualChange -= EpubViewController_OnVisualChange;
				}

				epubViewController.OnNavigatePage += EpubViewController_OnNavigatePage;
				epubViewController.OnNavigateChapter += EpubViewController_OnNavigateChapter;
                epubViewController.OnVisualChange += EpubViewController_OnVisualChange;
            }

			CurrentChapter = epubViewController;
			await epubViewController?.Load(percentLoad);
			// Reset so a later forward move starts at the top unless a caller presets a position
			// again.
			percentLoad = 0;
			return true;
		}
		/// <summary>
		/// The requested index is ignored; any pooled controller is reused (HashSet order is
		/// unspecified), else a new one is resolved and tracked.
		/// </summary>
		Task<ICoreViewController> PageNavigation_ViewFromIndex(int arg)
		{
			var item = PagesAvailable.FirstOrDefault();

			if (item != null)
				PagesAvailable.Remove(item);
			else
			{
				item = InstanceService.Resolve<IEpubChapterViewController>();
				AllPages.Add(item);
			}

			return Task.FromResult((ICoreViewController)item);
		}
		async Task<bool> PageNavigation_ViewDidDisappear(ICoreViewController viewController, int page)
		{
			// Matches the concrete EpubChapterViewController type, unlike the other callbacks,
			// which accept any IEpubChapterViewController.
			if (!(viewController is EpubChapterViewController epubChapterViewController))
				return false;

			await epubChapterViewController.ViewDidDisappear();
			return true;
		}
		async Task<bool> PageNavigation_ViewDidAppear(ICoreViewController viewController, int page)
		{
			if (!(viewController is EpubChapterViewController epubChapterViewController))
				return false;

			await epubChapterViewController.ViewDidAppear();
			return true;
		}
		/// <summary>
		/// Builds both bars, then fits the navigation view between them. With a top margin of 20,
		/// bar heights of 44 and a view 800 tall at Y 0: y = 20 + 44 = 64, height = 44 + 64 = 108,
		/// so the reading area spans Y 64 to 756, where the bottom bar starts.
		/// </summary>
		public void Setup(IReaderViewModel readerViewModel)
		{
			ReaderViewModel = readerViewModel;

			ReaderViewModel.SupportedOrientations = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;

			SetupTopBar();

			SetupBottomBar();

			var epubChapterViewControllerView = PageNavigation.View;
			var y = TopBarContainer.Rect.Y + TopBarContainer.Rect.Height;
			var height = BottomBarContainer.Rect.Height + y;
			var rectEpub = InstanceService.Resolve<ICoreRect>();
			rectEpub.X = 0;
			rectEpub.Y = y;
			rectEpub.Width = ReaderViewModel.View.Rect.Width;
			rectEpub.Height = ReaderViewModel.View.Rect.Height - height;
			epubChapterViewControllerView.Rect = rectEpub;

			ReaderViewModel.View.AddSubView(epubChapterViewControllerView);
		}
		/// <summary>
		/// The top bar sits at LeftAndTopMargin.Y across the full width, split into fifths: with
		/// width 500, the title is 300 wide at X 100 and the chapter progress 100 wide at X 400.
		/// </summary>
		void SetupTopBar()
		{
			TopBarContainer = InstanceService.Resolve<ICoreView>();

			var rect = InstanceService.Resolve<ICoreRect>();
			var readerViewModelRect = ReaderViewModel.View.Rect;
			rect.Width = readerViewModelRect.Width;
			rect.Height = DeviceInfo.AdjustDpi(44);
			rect.Y = LeftAndTopMargin.Y;
			TopBarContainer.Rect = rect;

			TopBarContainer.SetBackgroundColor("FFFFFF");

			ReaderViewModel.View.AddSubView(TopBarContainer);

			var rectContainer = TopBarContainer.Rect;
			var centerWidth = rectContainer.Width / 5;
			var readingTrackBorder = InstanceService.Resolve<ICoreView>();
			readingTrackBorder.Alpha = 0.3f;
			// A 1-unit line at 30% opacity along the bar's lower edge.
			rectContainer.Y = rectContainer.Height - DeviceInfo.AdjustDpi(1);
			rectContainer.Height = DeviceInfo.AdjustDpi(1);
			readingTrackBorder.Rect = rectContainer;
			readingTrackBorder.SetBackgroundColor("000000");
			TopBarContainer.AddSubView(readingTrackBorder);

			ChapterTitle = InstanceService.Resolve<ICoreLabel>();
			ChapterTitle.Text = "";

			rect = TopBarContainer.Rect;
			rect.Width = centerWidth * 3;
			ChapterTitle.Rect = rect;
			ChapterTitle.X = TopBarContainer.Rect.Width / 2 - rect.Width / 2;
			ChapterTitle.Y = 0;
			ChapterTitle.Alpha = 0.5f;
			ChapterTitle.FontSize = 12;
			ChapterTitle.TextColor = "000000";
			ChapterTitle.Alignment = CoreLabelAlignment.Center;

			TopBarContainer.AddSubView(ChapterTitle);

			ChapterProgress = InstanceService.Resolve<ICoreLabel>();
			ChapterProgress.Text = "-/-";

			rect = TopBarContainer.Rect;
			rect.Width = centerWidth;
			ChapterProgress.Rect = rect;
			ChapterProgress.X = TopBarContainer.Rect.Width - centerWidth;
			ChapterProgress.Y = 0;
			ChapterProgress.Alpha = 0.5f;
			ChapterProgress.FontSize = 12;
			ChapterProgress.TextColor = "000000";
			ChapterProgress.Alignment = CoreLabelAlignment.Center;
			TopBarContainer.AddSubView(ChapterProgress);
		}
		void SetupBottomBar()
		{
			// Placed flush with the bottom of the reader view: Y is the view's Y plus its height
			// minus the bar height.
			BottomBarContainer = InstanceService.Resolve<ICoreView>();

			var rect = InstanceService.Resolve<ICoreRect>();
			var readerViewModelRect = ReaderViewModel.View.Rect;
			rect.Width = readerViewModelRect.Width;
			rect.Height = DeviceInfo.AdjustDpi(44);
			rect.Y = readerViewModelRect.Height + readerViewModelRect.Y - rect.Height;
			BottomBarContainer.Rect = rect;

			BottomBarContainer.SetBackgroundColor("FFFFFF");

			ReaderViewModel.View.AddSubView(BottomBarContainer);

			var rectContainer = BottomBarContainer.Rect;
			var centerWidth = rectContainer.Width / 5;
			var readingTrackBorder = InstanceService.Resolve<ICoreView>();
			readingTrackBorder.Alpha = 0.3f;

			// Here the 1-unit line runs along the bar's top edge.
			rectContainer.X = 0;
			rectContainer.Y = 0;
			rectContainer.Height = DeviceInfo.AdjustDpi(1);

			readingTrackBorder.Rect = rectContainer;
			readingTrackBorder.SetBackgroundColor("000000");
			BottomBarContainer.AddSubView(readingTrackBorder);

			ReadingTrack = InstanceService.Resolve<ICoreLabel>();
			// Placeholder text shown until the first OnNavigatePage event replaces it.
			ReadingTrack.Text = "Estimando tempo...";

			rect = BottomBarContainer.Rect;
			// Four fifths of the width, offset 20 units from the left; the page progress takes the
			// last fifth on the right.
			rect.Width = centerWidth * 4;
			ReadingTrack.Rect = rect;
			ReadingTrack.X = DeviceInfo.AdjustDpi(20);
			ReadingTrack.Y = 0;
			ReadingTrack.Alpha = 0.5f;
			ReadingTrack.FontSize = 10;
			ReadingTrack.TextColor = "000000";
			ReadingTrack.Alignment = CoreLabelAlignment.Left;
			BottomBarContainer.AddSubView(ReadingTrack);

			PageProgress = InstanceService.Resolve<ICoreLabel>();
			PageProgress.Text = "-/-";

			rect = BottomBarContainer.Rect;
			rect.Width = centerWidth;
			PageProgress.Rect = rect;
			PageProgress.X = BottomBarContainer.Rect.Width - centerWidth;
			PageProgress.Y = 0;
			PageProgress.Alpha = 0.5f;
			PageProgress.FontSize = 12;
			PageProgress.TextColor = "000000";
			PageProgress.Alignment = CoreLabelAlignment.Center;
			BottomBarContainer.AddSubView(PageProgress);
		}
		
		/// <summary>
		/// Called only by the focused chapter, since FocusView attaches these handlers to one
		/// controller at a time.
		/// </summary>
		void EpubViewController_OnNavigatePage(string readingTrack, string pageProgress)
		{
			ReadingTrack.Text = readingTrack;
			PageProgress.Text = pageProgress;
		}
		void EpubViewController_OnNavigateChapter(string chapterTitle, string chapterProgress)
		{
			ChapterTitle.Text = chapterTitle;
			ChapterProgress.Text = chapterProgress;
		}
		void EpubViewController_OnVisualChange(string fontColor, string backgroundColor)
		{
			TopBarContainer.SetBackgroundColor(backgroundColor);
			BottomBarContainer.SetBackgroundColor(backgroundColor);

			ChapterTitle.TextColor = fontColor;
			ChapterProgress.TextColor = fontColor;
			ReadingTrack.TextColor = fontColor;
			PageProgress.TextColor = fontColor;
		}
		/// <summary>
		/// Reading position handed to the next FocusView load; InitViewer and
		/// NavigateToChapter(int, float) preset it before moving.
		/// </summary>
		float percentLoad = 0;
		public async Task InitViewer()
		{
			// Waits until the navigation view is ready before touching content or settings.
			await View.PrepareView;

			var history = await EpubService.LastRead(Edition);
			var contents = await EpubService.Contents(Edition);
			EpubSettings = await EpubService.Settings();
			UpdateVisuals();

			// A Dispose during the awaits above leaves PageNavigation null, so the viewer stops
			// here.
			if (PageNavigation == null)
				return;

			PageNavigation.TotalIndex = contents.Count;

			await PageNavigation.Initialize();

			if (history != null)
			{
				// After a short delay, the saved position is stored in percentLoad before the
				// jump, so FocusView opens the saved page at that progress.
				await Task.Delay(500);
				percentLoad = history.PageContentProgress;
				ShowPageId(history.PageIndex, false);
			}
		}
		/// <summary>
		/// Starts the index change without awaiting it and always returns 0.
		/// </summary>
		public int ShowPageId(int pageIndex, bool animated)
		{
			PageNavigation?.UpdateCurrentIndex(pageIndex, animated);
			return 0;
		}
		public async Task ShowPageId(string uri, bool animated)
		{
			// "Text/ch2.xhtml#note3" splits into the path "Text/ch2.xhtml" and the anchor "note3".
			string[] components = uri.Split("#", StringSplitOptions.None);

			// User interaction is disabled and the 0.4 s pause runs before any lookup.
			var message = InstanceService.Resolve<IRDPMessageInteraction>();
			message.Type = IXVELIOMessageType.DisabledUserInteraction;
			message.Send();
			await Task.Delay(TimeSpan.FromSeconds(0.4));


			var contents = await EpubService.Contents(Edition);
			// Picks the first content whose Uri is a substring of the path, so list order decides
			// when several match.
			var content = contents.Find(c => components[0]?.Contains(c?.Uri) ?? false);
			if (content == null)
				return;

			 await PageNavigation?.UpdateCurrentIndex(content.Index, false);

			if (CurrentChapter == null || components.Length < 2)
				return;

			// The anchor is then shown inside whichever chapter is current after the move.
			await CurrentChapter.ShowChapter(components[1]).ConfigureAwait(false);
		}
		public async void NavigateToChapter(int index, float progress)
		{
			var message = InstanceService.Resolve<IRDPMessageInteraction>();
			message.Type = IXVELIOMessageType.DisabledUserInteraction;
			message.Send();
			await Task.Delay(TimeSpan.FromSeconds(0.4));

			// For the chapter already shown, only its position changes; for another one, the
			// progress waits in percentLoad for FocusView.
			if (index == CurrentIndex)
				await CurrentChapter.Load(progress);
			else
			{
				percentLoad = progress;
				await PageNavigation?.UpdateCurrentIndex(index, false);
			}
		}
		public async void NavigateToChapter(int index, bool animated = true)
		{
			var chapters = await EpubService.Chapters(Edition);
			IEpubChapter chapter = chapters.Find(c => c.Index == index);

			var section = chapter as EpubChapterWrapper;
			// A HEADER navigation item is replaced by the item at the next index, e.g. a header at
			// 3 leads to chapter 4.
			if (section != null && section.NavigationItem.Type == EpubNavigationItemType.HEADER)
				chapter = chapters.Find(c => c.Index == index + 1);

			if (chapter == null)
				return;

			NavigateToChapter(chapter, animated);
		}
		public async void NavigateToChapter(IEpubChapter chapter, bool animated = true)
		{
			var message = InstanceService.Resolve<IRDPMessageInteraction>();
			message.Type = IXVELIOMessageType.DisabledUserInteraction;
			message.Send();
			await Task.Delay(TimeSpan.FromSeconds(0.4));

			var contents = await EpubService.Contents(Edition);
			// Matches content by substring of the chapter Uri, the same way ShowPageId(string,
			// bool) matches a tapped link's path.
			var content = contents.Find(c => chapter.Uri?.Contains(c?.Uri) ?? false);
			if (content == null)
				return;

			await PageNavigation?.UpdateCurrentIndex(content.Index, false);

			if (CurrentChapter == null)
				return;

			// Scrolls the current chapter to the chapter's anchor after the move.
			await CurrentChapter.ShowChapter(chapter.Anchor);
		}
	}
}
