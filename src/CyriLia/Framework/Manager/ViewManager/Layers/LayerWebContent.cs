/*
 * Shows an HtmlContent or Link activity in a web view and exposes bridge plugins to the page.
 * Render only checks and stores the model. Load registers the plugins the first time it runs,
 * attaches the web view, resolves the activity to a URL and loads it. For packaged content,
 * resolution searches the local copy for index.html and downloads the package when it is missing
 * and the device is online, with a status overlay shown meanwhile. The web view starts transparent
 * and fades in when loading starts, and the overlay is hidden when loading ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.ActivitiesType;
using CyriLia.Framework.Manager.WebviewPluginService;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.IO;
using System.Linq;
using MvvmCross;
using CyriLia.Framework.Extensions;
using IXVELIOMenuStandard.SharedUtilities;
namespace CyriLia.Framework.Manager.ViewManager.Layers
{
	[InstanceIoC(SpecificType = typeof(ILayerWebContent))]
	public class LayerWebContent : ILayerWebContent
	{
		IDeviceInfo DeviceInto { get; set; }
		ICoreWebView WebView { get; set; }

		IActivityModel ActivityModel { get; set; }
		ILearningService LearningService { get; set; }
		INetworkReachabilty NetworkReachabilty { get; set; }
		IRDPFileSystem FileSystem { get; set; }

		/// <summary>
		/// Makes RegisterServices run only once per instance, on the first Load.
		/// </summary>
		bool pluginLoaded = false;
		IPageViewStatusDownload StatusDownload { get; set; }

		public ICoreView View { get; private set; }
		/// <summary>
		/// When no model was rendered, Load passes this value to the web view as set. Otherwise
		/// Load overwrites it with the resolved URI, which can be null.
		/// </summary>
		public string Url { get; set; }
		Dictionary<string, ICDVPlugin> Plugins { get; set; }
		public LayerWebContent(ICoreView container, ICoreWebView webView,
							   IPageViewStatusDownload statusDownload,
							   IDeviceInfo deviceInfo,
							   ILearningService learningService,
							   INetworkReachabilty networkReachabilty,
							   IRDPFileSystem fileSystem)
		{
			Plugins = new Dictionary<string, ICDVPlugin>();
			StatusDownload = statusDownload;

			View = container;
			WebView = webView;
			// Starts fully transparent; WebView_StartLoad fades it to opaque over 0.4 s.
			WebView.Alpha = 0;
			WebView.StartLoad += WebView_StartLoad;
			webView.EndLoad += WebView_EndLoad;

			LearningService = learningService;
			DeviceInto = deviceInfo;
			NetworkReachabilty = networkReachabilty;
			FileSystem = fileSystem;
		}
		public void Dispose()
		{
			WebView?.Dispose();
			WebView = null;

			StatusDownload?.Dispose();
			StatusDownload = null;

			View?.Dispose();
			View = null;

			Plugins.Clear();
		}

		void RegisterServices()
		{

			var learning = Mvx.IoCProvider.Resolve<ILearningPlugin>();
			var storage = Mvx.IoCProvider.Resolve<IStoragePlugin>();
			var paywall = Mvx.IoCProvider.Resolve<IPaywallPlugin>();
			var shelf = Mvx.IoCProvider.Resolve<IShelfPlugin>();
			var reader = Mvx.IoCProvider.Resolve<IReaderPlugin>();
			var global = Mvx.IoCProvider.Resolve<IGlobalMessagePlugin>();
			var edition = Mvx.IoCProvider.Resolve<IEditionPlugin>();
			var util = Mvx.IoCProvider.Resolve<IUtilPlugin>();

			// The reader plugin is exposed under both "Reader" and "ReaderPlugin". Names added
			// through Register are merged in with Dictionary.Add, which throws ArgumentException
			// if a name equals one of these built-in keys.
			Dictionary<string, ICDVPlugin> services = new Dictionary<string, ICDVPlugin>
			{
				{ "LearningPlugin", learning },
				{ "StoragePlugin", storage },
				{ "ShelfPlugin", shelf },
				{ "PaywallPlugin", paywall },
				{ "Reader", reader },
				{ "ReaderPlugin", reader },
				{ "GlobalMessagePlugin", global },
				{ "EditionPlugin", edition },
				{ "UtilPlugin", util },
			};
			Plugins.ForEach(p => { services.Add(p.Key, p.Value); });

			Mvx.IoCProvider.Resolve<IWebviewPluginService>().RegisterServices(WebView, services, true);
		}
		public Task<bool> Render(IActivityModel model)
		{
			// Only web content (a zip) and Link activities can be shown here; a null model is also
			// refused with false.
			if(model?.Type != ActivityType.HtmlContent && model?.Type != ActivityType.Link)
				return Task.FromResult(false);

			// No URL work happens here; ActivityUri resolves the model during Load.
			ActivityModel = model;
			return Task.FromResult(true);
		}
		void WebView_StartLoad()
		{
			WebView?.ApplyAnimation(new CoreViewAnimation()
			{
				FloatValue = 1.0f,
				Type = CoreViewAnimationType.Alpha
			}, 0.4f, 0, CoreTransition.EaseOut);
		}
		async void WebView_EndLoad()
		{
			//webview finish load
			if (StatusDownload == null) return;
			// Hides the download overlay that ActivityUri may have shown.
			await StatusDownload?.Hidden();
		}
		public async Task Load()
		{
			if (pluginLoaded == false)
			{
				pluginLoaded = true;
				RegisterServices();
			}

			View.AddSubView(WebView);
			WebView.Rect = WebView.FullRect();

			if (ActivityModel != null)
			{
				Url = await ActivityUri(ActivityModel);
			}

			// Any exception from setting the orientation or from LoadUrl is caught and discarded,
			// so Load still completes normally.
			try
			{
				// Allows both portrait and landscape while web content is shown.
				DeviceInto.OrientationSupported = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;
				WebView.LoadUrl(Url);
			}
			catch (Exception)
			{
			}
		}
		public Task Unload()
		{
			WebView?.Unload();
			return Task.FromResult(0);
		}
		public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
		{

		}
		public void DidRotation()
		{

		}
		/// <summary>
		/// The first plugin registered under a name is kept, and later ones with that name are
		/// ignored. Only plugins registered before the first Load reach the web view, because
		/// RegisterServices runs once.
		/// </summary>
		public void Register(ICDVPlugin plugin, string name)
		{
			if(Plugins.ContainsKey(name)) return;
			Plugins.Add(name, plugin);
		}
		async Task<string> ActivityUri(IActivityModel model)
		{
			var uri = "";
			switch (model.Type)
			{
				case ActivityType.Link:
					var link = await ActivityIxvelioLink.Create(model.JsonProperties);
					// A missing link or URL leaves uri null, and Load then passes null to LoadUrl.
					uri = link?.Url;
					// A Link activity that points to a .zip is treated as packaged web content:
					// the model's type is changed for good and resolved again.
					if (link?.Url.EndsWith(".zip", StringComparison.InvariantCulture) == true)
					{
						model.Type = ActivityType.HtmlContent;
						return await ActivityUri(model);
					}
					break;

				case ActivityType.HtmlContent:
					// index.html is searched for under the activity's local folder; null means the
					// package is not available locally.
					var localPath = await LearningService.ActivityLocalPath(model);
					uri = await FileUtilities.FinderInPath(FileSystem, "index.html", localPath);
					// When offline, only the alert is shown and no download is tried, so the
					// result stays null.
					if (uri == null && !NetworkReachabilty.HasInternet())
					{
						ShowMessageLoadFail();
					}
					else if (uri == null)
					{
						// The overlay is keyed to the activity token and shown while the package
						// downloads, then the lookup runs once more; if index.html is still missing
						// the overlay is hidden and an alert is shown.
						await StatusDownload.Setup(View, ActivityModel.Token());
						await StatusDownload.Show();
						await LearningService.Download(new List<IActivityModel>() { model });
						localPath = await LearningService.ActivityLocalPath(model);
						uri = await FileUtilities.FinderInPath(FileSystem, "index.html", localPath);
						if (uri == null)
						{
							await StatusDownload.Hidden();
							ShowMessageLoadFail();
						}
					}
					break;
			}

			return uri;
		}

		void ShowMessageLoadFail(string customMessage = null)
		{
			var dialog = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			if (string.IsNullOrEmpty(customMessage))
			{
				// The message depends on connectivity at the moment the alert is shown, unless a
				// custom message is given.
				customMessage = NetworkReachabilty.HasInternet() ? UiMessages.LoadEditionFail : UiMessages.LoadEditionFailWithoutInternet;
			}

			dialog.Message = customMessage;
			dialog.Title = UiMessages.LoadEditionFailTitle;
			dialog.PositiveLabel = "Ok";
			dialog.Show();
		}
	}
}
