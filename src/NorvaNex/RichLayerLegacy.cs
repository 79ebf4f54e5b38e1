/*
 * Starts a legacy edit session for one annotation. It takes a preview of the page without
 * annotations, falling back to a cached thumbnail, and stores it on the plugin. It then presents
 * the edit modal, and when that modal disappears it ends edit mode and reloads the layer.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Model;
using System.Linq;
using System.IO;

namespace NorvaNex {

	public class RichLayerLegacy
	{
		static bool editing;

		internal static async Task LegacyEditAnnotation(RichLayer layer, ILayerModalComponent modal, IRichAnnotationPlugin plugin, IRichAnnotationModel annotation)
		{
			// The static flag lets only one edit session run at a time; it is cleared when
			// the modal disappears or when setup fails before the modal is shown.
			if (editing || annotation == null || !annotation.EditMode) return;

			editing = true;
			try {
			var cache = RichAnnotationService.InstanceService.Resolve<ICacheFileNameBuilder>();
			var annotationService = RichAnnotationService.InstanceService.Resolve<IAnnotationService>();
			var message = RichAnnotationService.InstanceService.Resolve<IRDPSystemMessage>();
			// The same message object is reused later to announce the end of edit mode.
			message.Type = SystemMessageType.ui_annotation_edit_mode_begin;
			message.Send();

			var components = layer.annotations.Keys.ToList();
			// Every annotation view is hidden so the snapshot shows only the page; they are shown
			// again right after the capture.
			components.ForEach(c => c.View.Hidden(true));
			var container = layer.LayerManager?.Container;
			if (container != null) {
				// The snapshot stream is copied to memory and stored as base64 page preview text
				// on the plugin.
				using (var st = await container.ViewToImageDataAsync()) {
					if (st != null) {
						using (var ms = new MemoryStream()) {
							await st.CopyToAsync(ms);
							var imageBase64 = Convert.ToBase64String(ms.ToArray());
							plugin.Common.Base64PagePreview = imageBase64;
						}
					}
				}
			}
			components.ForEach(c => c.View.Hidden(false));

			// Used only when no snapshot was stored. The page cache is resolved first, then the
			// local thumbnail is preferred over the remote URI.
			if (string.IsNullOrEmpty(plugin.Common.Base64PagePreview))
			{
				var page = await annotation.Page();
				if (page != null)
				{
					await cache.Resolve(page, true, true);
					plugin.Common.PreviewPath = page.ThumbLocal ?? page.ThumbUri;
				}
			}
			// Runs when the modal disappears: edit mode is turned off, the end message is sent,
			// and after a 200 ms wait the flag is cleared and the layer is unloaded and reloaded.
			modal.ViewWillDisappear += async () => {
				annotationService.RichAnnotationEditMode = false;
				message.Type = SystemMessageType.ui_annotation_edit_mode_end;
				message.Send();
				await Task.Delay(200);
				editing = false;
				layer.Unload();
				await layer.Load();
			};
			// Init runs before the modal is presented, so Uri is set by the time WillAppear runs.
			await modal.Init(annotation, plugin);
			var viewService = RichAnnotationService.InstanceService.Resolve<IViewService>();
			viewService.PresentModal(modal);
			} catch {
				// Clears the flag so a later edit can start, then rethrows the original exception.
				editing = false;
				throw;
			}
		}
	}
}
