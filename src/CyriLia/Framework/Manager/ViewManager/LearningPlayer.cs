using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Manager.ViewManager.Layers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager
{
    /// <summary>
    /// The learning player: the activities of one offer (the model's, else the active one), in the
    /// offer's order, one page each. Pages are empty placeholders until focused; the focused one
    /// gets the layer that shows its activity (an edition, or a web page, link or downloaded
    /// content), and that activity becomes the active one.
    /// </summary>
    [IxvelioModuleAttributeIoC(SpecificType = typeof(ILeaningPlayer))]
    public class LearningPlayer : ILeaningPlayer
    {
        public ILearningPlayerViewModel Model { get; set; }
        public ICoreView View { get; private set; }
        private IPageNavigation<ICoreViewController> Contents { get; set; }
        private List<IActivityModel> Activities { get; set; } = new List<IActivityModel>();
        private Dictionary<int, LayerEmptyContent> Controllers { get; } = new Dictionary<int, LayerEmptyContent>();
        private LayerEmptyContent currentController;
        private ILearningService LearningService { get; }
        private ILearningContentService LearningContentService { get; }
        private IConfigManager ConfigManager { get; }
        private string ComponentBackgroundColor { get; set; }

        public LearningPlayer(ICoreView container, ILearningService learningService,
                              ILearningContentService learningContentService, IConfigManager configManager)
        {
            View = container;
            LearningService = learningService;
            LearningContentService = learningContentService;
            ConfigManager = configManager;
        }

        /// <summary>
        /// Runs once: a second call returns as soon as the pages exist.
        /// </summary>
        public async Task Setup()
        {
            if (Contents != null)
            {
                return;
            }

            LearningService.UnregisterActivity(LearningService.ActiveActivity());

            var offer = Model?.Offer ?? LearningService.ActiveOffer();
            if (offer != null)
            {
                await LearningContentService.ExtractModels(new List<IOfferModel> { offer }, null, null, Activities);
            }

            Contents = Mvx.IoCProvider.Resolve<IPageNavigation<ICoreViewController>>();
            Contents.View.Name = "LearningPlayer";

            View.Rect = View.FullRect();
            View.AddSubView(Contents.View);
            Contents.View.Rect = Contents.View.FullRect();

            ComponentBackgroundColor = await ConfigManager.GetValue<string>(ConfigType.LearningEditionPlayerBackgroundComponentColor, true);
            View.SetBackgroundColor(ComponentBackgroundColor);
            Contents.View.SetBackgroundColor(ComponentBackgroundColor);

            Contents.ViewFromIndex += ViewFromIndex;
            Contents.WillUseView += (view, index) => Task.FromResult(true);
            Contents.DiscartView += DiscartView;
            Contents.FocusView += FocusContent;

            Contents.TotalIndex = Activities.Count;
            Contents.CurrentIndex = 0;
            await Contents.Initialize();
        }

        private Task<ICoreViewController> ViewFromIndex(int index)
        {
            if (!Controllers.TryGetValue(index, out var page))
            {
                page = new LayerEmptyContent();
                page.View.Rect = View.Bounds();
                page.View.SetBackgroundColor(ComponentBackgroundColor);
                Controllers.Add(index, page);
            }
            return Task.FromResult<ICoreViewController>(page);
        }

        private bool DiscartView(ICoreViewController view)
        {
            var page = Controllers.FirstOrDefault(pair => pair.Value == view);
            if (page.Value == null)
            {
                return false;
            }
            Controllers.Remove(page.Key);
            page.Value.Unload();
            page.Value.Dispose();
            return true;
        }

        /// <summary>
        /// Only one activity is loaded at a time: the page that loses focus is unloaded.
        /// </summary>
        private async Task<bool> FocusContent(ICoreViewController view)
        {
            var page = Controllers.FirstOrDefault(pair => pair.Value == view);
            if (page.Value == null || page.Key >= Activities.Count)
            {
                return false;
            }
            if (currentController == page.Value)
            {
                return true;
            }

            currentController?.Unload();
            currentController = page.Value;

            var activity = Activities[page.Key];
            var layer = await CorrectLayer(activity);
            if (layer == null)
            {
                return false;
            }

            LearningService.RegisterActivity(activity);
            page.Value.RegisterSubContent(layer);
            await page.Value.Load();
            return true;
        }

        /// <summary>
        /// An edition activity plays in the reader layer; every other kind the web layer accepts
        /// (a link, downloaded web content) in a web layer. Null when neither can show it.
        /// </summary>
        private async Task<ILayerContent> CorrectLayer(IActivityModel activity)
        {
            if (activity.Type == ActivityType.IxvelioContent)
            {
                var ixvelio = Mvx.IoCProvider.Resolve<ILayerIxvelioContent>();
                if (await ixvelio.Render(activity))
                {
                    return ixvelio;
                }
                ixvelio.Dispose();
                return null;
            }

            var web = Mvx.IoCProvider.Resolve<ILayerWebContent>();
            web.View.SetBackgroundColor("#ffffff");
            if (await web.Render(activity))
            {
                return web;
            }
            web.Dispose();
            return null;
        }

        public void Close()
        {
            Model?.Close();
        }

        public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
        {
            (currentController as ISupportOrientation)?.WillRotation(to, from);
        }

        public void DidRotation()
        {
            (currentController as ISupportOrientation)?.DidRotation();
        }

        /// <summary>
        /// The pages go before the view that holds them; the activity shown stops being the active
        /// one.
        /// </summary>
        public void Dispose()
        {
            LearningService.UnregisterActivity(LearningService.ActiveActivity());
            currentController = null;
            foreach (var page in Controllers.Values)
            {
                page.Dispose();
            }
            Controllers.Clear();
            Contents?.Dispose();
            Contents = null;
            View?.Dispose();
            View = null;
        }
    }
}
