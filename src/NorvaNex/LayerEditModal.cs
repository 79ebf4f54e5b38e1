/*
 * Hosts the annotation editor in a web view inside a modal. The constructor resolves the container
 * view. Init stores the plugin and model and fetches the local content path into Uri. WillAppear
 * then builds the web view once, registers the services, fills the container, injects Cordova and
 * loads Uri. WillDisappear only forwards to the ViewWillDisappear callback that the caller
 * attaches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Model;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace NorvaNex {

    public abstract class LayerEditModal: ILayerModalComponent {
        public string Uri {
            get; private set;
        }
        public ICoreView View { get; set; }
        public ICoreWebView Viewer { get; set; }
        public IRichAnnotationPlugin Plugin { get; set; }

        /// <summary>
        /// Set by Init and handed to the plugin in WillAppear, before the page loads.
        /// </summary>
        IRichAnnotationModel Model { get; set; }

        public Action ViewWillDisappear { get; set; }
        public string Title { get; set; }

        public LayerEditModal() {
            Prepare();
        }

        public void Prepare() {
            View = RichAnnotationService.InstanceService.Resolve<ICoreView>();
        }

        public void Dispose() {
            Plugin?.Dispose();
            Plugin = null;
            View?.Dispose();
            View = null;
            Viewer?.Dispose();
            Viewer = null;
        }

        public async Task Init(IRichAnnotationModel model, IRichAnnotationPlugin plugin) {
            Plugin = plugin;
            Model = model;
            // ConfigureAwait(false) means the rest of Init may run off the calling thread.
            Uri = await RichAnnotationService.Instance.Legacy.ContentLocalPath().ConfigureAwait(false);
        }

        public void AddView(ICoreView view) {
            if (view == null) return;

            View?.AddSubView(view);
        }

        public async void WillAppear() {
            // Creates the web view at most once. If Init has not yet set a path, Viewer stays null
            // and a later call can try again.
            if (Viewer != null || string.IsNullOrEmpty(Uri)) return;

            Viewer = RichAnnotationService.InstanceService.Resolve<ICoreWebView>();
            Viewer.SetBackgroundColor("#ffffff");
            Viewer.Name = "AnnotationContainerEdit";
            Plugin.Model = Model;
            // The plugin and a resolved shelf plugin are registered under these names before the
            // web view is added or loaded.
            Viewer.RegisterServices(new Dictionary<string, ICDVPlugin> {
                {"RichAnnotationPlugin", Plugin},
                {"ShelfPlugin", RichAnnotationService.InstanceService.Resolve<IShelfPlugin>()}
            });
            View.AddSubView(Viewer);
            Viewer.Rect = Viewer.FullRect();
            // Awaited so Cordova is injected before LoadUrl starts the page; as async void,
            // callers cannot await this method.
            await Viewer.InsertCordova(Uri);
            Viewer.LoadUrl(Uri);
        }

        public void WillDisappear() {
            // Callers attach handlers with +=, so every attached handler runs.
            ViewWillDisappear?.Invoke();
        }
    }
}
