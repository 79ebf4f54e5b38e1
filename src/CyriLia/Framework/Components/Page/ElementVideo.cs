/*
 * Builds a video element and measures its playback. Each play callback stores a start time; each
 * stop callback reports the elapsed milliseconds with page and publication ids, then restarts the
 * clock. InternalLoadContent applies the Video settings, awaits loading the URL, then plays or
 * stops according to AutoPlay. Focusing with a rect redraws the video.
 */
namespace CyriLia.Framework.Components.Page
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MvvmCross;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Manager.RichPacks.SubElements;
    using CyriLia.Framework.Notification;

    [InstanceIoC(SpecificType = typeof(IElementVideo))]
    public class ElementVideo : ElementBase, IElementVideo
    {
        public override ICoreView View
        {
            get { return this.masterView; }
        }
        private ICoreVideo masterView;
        private bool disposed;

        /// <summary>
        /// Start of the current measurement, set on play and again after each stop.
        /// </summary>
        private DateTime initializedInteraction;
        public override void CreateViews()
        {
            base.CreateViews();
            this.masterView = this.CreateView<ICoreVideo>();
            this.masterView.Name = "ElementVideo|Video";
            this.masterView.PlayListen += RegisterPlayEvent;
            this.masterView.StopListen += RegisterStopEvent;
        }
        private void RegisterPlayEvent()
        {
            this.initializedInteraction = DateTime.UtcNow;
        }
        /// <summary>
        /// The report is skipped when there is no page renderer, but the clock is reset either way.
        /// For example, a stop 2.5 s after play reports 2500 ms.
        /// </summary>
        private void RegisterStopEvent()
        {
            var nowDate = DateTime.UtcNow;
            var diff = nowDate - this.initializedInteraction;
            if (this.PageRender != null)
            {
                var renderer = this.PageRender.RootPage;
                var tapDic = new Dictionary<string, object>{
                    {"page", renderer.Model.PageSetId},
                    {"publication_id", renderer.Model.EditionFK},
                    {"elapsed_time",(long)diff.TotalMilliseconds}
                };
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.Videos, tapDic).Send();
            }
            this.RegisterPlayEvent();
        }

        public override void Dispose(bool disposing)
        {
            if (this.disposed || !disposing) return;
            this.disposed = true;
        }

        internal override async Task InternalLoadContent()
        {
            // Direct cast: ElementInfo must be a Video, otherwise an InvalidCastException is
            // thrown.
            var info = (Video)this.ElementInfo;

            this.masterView.HideControllers = info.HideControllers;
            this.masterView.Repeat = info.Repeat;
            
            // Play or Stop is applied only after loading has finished.
            await this.masterView.LoadUri(info.Url);

            if (info.AutoPlay) this.masterView.Play(); 
            else this.masterView.Stop();
        }

        public override void Focus(ICoreRect focusRect)
        {
            base.Focus(focusRect);
            this.masterView.Redraw();
        }
    }
}
