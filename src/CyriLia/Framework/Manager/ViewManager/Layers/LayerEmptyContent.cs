/*
 * Wraps one optional sub-content in a view that also holds a loading overlay, and passes load,
 * unload and rotation calls through to that sub-content. The constructor builds the container and
 * a full-size ReaderLoading overlay. RegisterSubContent swaps the sub-content, and the initialized
 * flag, set by Load and cleared by Unload, decides whether a new sub-content is loaded at once.
 * When it is, the overlay fades out afterwards. Unload makes the overlay fully visible again.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager.Layers
{
	[InstanceIoC(SpecificType = typeof(ILayerContent))]
	public class LayerEmptyContent : ILayerContent
	{
		public ICoreView View { get; private set; }
		public ILayerContent SubContent { get; private set; }
		public ILayerMainContainer Main { get; set; }
		public ReaderLoading Loading { get; set; }
		/// <summary>
		/// True from Load until Unload. RegisterSubContent reads it to decide whether a newly
		/// registered sub-content is loaded right away or waits for the next Load.
		/// </summary>
		bool initialized = false;
		public LayerEmptyContent()
		{
			View = Mvx.IoCProvider.Resolve<ICoreView>();
			Loading = new ReaderLoading();
			// The overlay is added first, so any sub-content view added later sits above it. That
			// is why RegisterSubContent calls BringToFront before fading it.
			View.AddSubView(Loading.View);
			Loading.View.Rect = Loading.View.FullRect();
		}

		public void Dispose()
		{
			Loading?.Dispose();
			Loading = null;

			SubContent?.Dispose();
			SubContent = null;

			View?.Dispose();
			View = null;
			Main = null;
		}

		public async void RegisterSubContent(ILayerContent content)
		{
			SubContent?.Dispose();
			SubContent = null;

			// After Dispose, View is null, so content registered then is disposed and dropped
			// instead of attached.
			if (View == null)
			{
				content?.Dispose();
				content = null;
			}
			
			SubContent = content;
			if (SubContent == null)
				return;
			
			View.AddSubView(SubContent.View);
			// Before the first Load, the sub-content is only attached. Load sizes it and loads it
			// later.
			if (initialized == false)
				return;
			
			await Load();
			// The overlay is raised above the new sub-content, set to full opacity, faded to 0
			// over 0.4 s, and hidden when the fade completes.
			Loading.View.BringToFront();
			Loading.View.Hidden(false);
			Loading.View.Alpha = 1;
			Loading.View.ApplyAnimation(new CoreViewAnimation()
			{
				FloatValue = 0,
				Type = CoreViewAnimationType.Alpha,
			}, 0.4f, 0, CoreTransition.EaseOut, 
			null, 
			() =>
			{
				Loading?.View?.Hidden(true);
			});
		}
		public Task Load()
		{
			initialized = true;
			if (SubContent != null)
			{
				SubContent.View.Rect = SubContent.View.FullRect();
				return SubContent.Load();
			}
			return Task.FromResult(0);
		}
		public Task Unload()
		{
			initialized = false;
			// The sub-content's Unload task is not awaited, so this method returns a completed
			// task before that unload finishes.
			SubContent?.Unload();
			if (Loading?.View != null)
			{
				Loading.View.Hidden(false);
				Loading.View.Alpha = 1;
			}

			return Task.FromResult(0);
		}
		public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
		{

			// Rotation reaches the sub-content only if it implements ISupportOrientation;
			// otherwise nothing happens.
			var supportRotation = SubContent as ISupportOrientation;
			supportRotation?.WillRotation(to, from);

		}
		public void DidRotation()
		{
			var supportRotation = SubContent as ISupportOrientation;
			supportRotation?.DidRotation();
		}
	}
}
