/*
 * Places an edition's watermark image over a page container, fading it in. Load goes from the
 * layer manager's page model to its edition, asks the watermark service whether one exists, and
 * picks the image for the page's orientation. It then stretches an image view over the container
 * and brings it to the front. Any missing link in that chain makes Load return without adding
 * anything.
 */
using System;
using CyriLia.Framework.Components.Page.Layers;
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using System.Collections.Generic;
using CyriLia.Framework.Utilities.Enum;
using MvvmCross;
namespace CyriLia.Framework.Manager.Watermark
{
	public class WatermarkLayer : IPageLayer
	{
		public IPageLayerManager LayerManager { get; set; }
		public LayerPriority Priority { get; set; }
		ICoreImageView waterView;
		IWatermarkService watermarkService;
		public WatermarkLayer()
		{
			waterView = Mvx.IoCProvider.Resolve<ICoreImageView>();
			watermarkService = Mvx.IoCProvider.Resolve<IWatermarkService>();
		}
		public async Task Load()
		{
			var page = LayerManager?.Page?.Model;
			if (page == null) return;
			
			var edition = await page.Edition();
			if (edition == null)
			{
				return;
			}

			if (!await watermarkService.HasWatermark(edition) || LayerManager?.Container == null)
				return;
			
			// A landscape page gets the landscape image; any other orientation gets the portrait
			// image.
			var watermarkRaw = await watermarkService.ImageLocalPath(edition, LayerManager?.Page?.Orientation == PublicationOrientation.Landscape ? InterfaceOrientation.Landscape : InterfaceOrientation.Portrait);
			
			var container = LayerManager?.Container;
			if (string.IsNullOrEmpty(watermarkRaw) || waterView == null || container == null)
				return;
			
			waterView.Load(watermarkRaw);
			waterView.Rect = container.Rect;
			// Starts at 0.1 opacity. AnimateWatermark then raises it to 1.0 over 0.4 s with a
			// linear curve.
			waterView.Alpha = 0.1f;
			
			container.AddSubView(waterView);
			waterView.BringToFront();
			AnimateWatermark();

		}
		public void Focus(ICoreRect focusRect)
		{

		}
		/// <summary>
		/// Unload releases the image but keeps the view for reuse. Dispose nulls the view, so a
		/// later Load returns at its null check.
		/// </summary>
		public void Unload()
		{
			waterView?.Unload();
		}
		public void Dispose()
		{
			waterView?.Dispose();
			waterView = null;
			
		}
		void AnimateWatermark()
		{
			var list = new List<ICoreViewAnimation>()
			{
				new CoreViewAnimation
				{
					FloatValue = 1.0f,
					Type = CoreViewAnimationType.Alpha
				},
			};

			waterView.ApplyAnimations(list,
				0.4f, 0, CoreTransition.Linear);
		}
	}
}
