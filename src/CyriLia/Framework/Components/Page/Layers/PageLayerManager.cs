/*
 * Discovers page layer types by reflection, builds them through the MvvmCross IoC container and
 * keeps them in one set that is loaded, unloaded, focused and disposed together. Setup binds a
 * page render view. LoadLayers then attaches a one-finger long-press recognizer to that page's
 * render container and loads layers by ascending Priority, and UnloadLayers reverses both steps.
 * The recognizer's begin check stores the page's enabled long-press actions in a field, and
 * Handler reads that stored list, so the two callbacks share state. A layer added while the
 * manager is loaded is loaded at once.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Popover;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Utilities;
using System.Linq;

namespace CyriLia.Framework.Components.Page.Layers
{
    [InstanceIoC()]
    public class PageLayerManager: IPageLayerManager, IDisposable
    {
        private IConfigManager configManager;
        /// <summary>
        /// Being a HashSet, adding the same layer instance twice keeps one entry, and plain
        /// iteration follows no particular order.
        /// </summary>
        public HashSet<IPageLayer> ActiveLayers { get; }
        public IPageRenderView Page { get; private set; }
        private ICoreLongPressGestureRecognizer longPress;
        /// <summary>
        /// Enabled long-press actions from the most recent begin check, read later by Handler.
        /// </summary>
        private List<IElementAction> actionsOptions;

        /// <summary>
        /// Raised with the recognizer as sender, and only after a single long-press action has been
        /// invoked.
        /// </summary>
        public event EventHandler OnLongPressGesture;

        public PageLayerManager(IConfigManager configManager)
        {
            ActiveLayers = new HashSet<IPageLayer>();
            // Each manager resolves its own recognizer and configures it for one touch with a 300
            // minimum press duration.
            this.longPress = Mvx.IoCProvider.Resolve<ICoreLongPressGestureRecognizer>();
            this.longPress.MinimumPressDuration = 300;
            this.longPress.NumberOfTouchesRequired = 1;
            this.longPress.Handler += Handler;
            this.longPress.ShouldBeginTouch += LongPressOnRecognizerGesture;
            this.configManager = configManager;
            // InitializeLayers is virtual and runs from this constructor, so an override runs
            // before any derived constructor body.
            this.InitializeLayers();
        }

        /// <summary>
        /// Unloading comes first so the recognizer leaves the container while Page is still known.
        /// Layers are disposed next, then the set is cleared, the recognizer released, and the
        /// Dispose(bool) hook called last.
        /// </summary>
        public void Dispose()
        {
            this.UnloadLayers();
            this.DisposeLayers();
            this.ActiveLayers.Clear();
           this.longPress?.Dispose();
            this.longPress = null;
            this.Dispose(true);
        }

        public virtual void Dispose(bool disposing){}
        
        /// <summary>
        /// Queries the page again on every call and overwrites the cached list. This reads Page,
        /// which Setup must have assigned.
        /// </summary>
        private List<IElementAction> HasActionTypeLongPress()
        {
            actionsOptions = this.Page.Actions(ActionType.LongPress);
            actionsOptions = actionsOptions.Where(a => a.Enabled()).ToList();
            return actionsOptions;
        }

        /// <summary>
        /// Returning false stops the recognizer from beginning, so a page without enabled
        /// long-press actions keeps its touches.
        /// </summary>
        private bool LongPressOnRecognizerGesture(ICoreGestureTouch touch, ICoreGestureRecognizer gesture)
        {
            return HasActionTypeLongPress().Count > 0;
        }

        /// <summary>
        /// Acts only when exactly one action is cached; with two enabled actions nothing is invoked
        /// and the event is not raised.
        /// </summary>
        private void Handler(ICoreGestureRecognizer gesture)
        {
            var gestureView = gesture.View;
            
            if (gestureView == null || actionsOptions.Count == 0){
                return;
            }
            
            var location = gesture.Touch;
            if (actionsOptions.Count == 1){
                var action = actionsOptions.First();
                // The touch is converted into the action's element coordinates before it is passed
                // to InvokeAction.
                var correctPoint = this.CorrectPoint(gestureView, action?.Element, location);
                action.InvokeAction(correctPoint);
                this.OnLongPressGesture?.Invoke(gesture, null);
            }
        }

        /// <summary>
        /// Maps the touch from the origin view's coordinate space into the target element's view.
        /// If either one is missing, the raw touch coordinates are returned.
        /// </summary>
        private ICorePoint CorrectPoint(ICoreView origin, IElementBase toElement, ICoreGestureTouch gesture)
        {
            ICorePoint point = CorePoint.MakePoint(gesture.X, gesture.Y);
            if (origin == null || toElement == null)
                return point;
            
            point = origin.ConvertPoint(point, toElement.View);
            return point;
        }

        /// <summary>
        /// Anchors a resolved popover at the view's native view and clamps its size to the screen;
        /// for example, 2000x500 on a 1080x1920 screen gives 1080x500.
        /// </summary>
        private ICorePopover CreatePopover(ICoreView coreView, int width, int height)
        {
            var pop = Mvx.IoCProvider.Resolve<ICorePopover>();
            var screenSize = Mvx.IoCProvider.Resolve<IDeviceInfo>().GetScreenSize();
            pop.Setup(coreView.NativeView<object>());

            pop.SetContentSize(Math.Min(width, screenSize.Width), Math.Min(height, screenSize.Height));

            return pop;
        }

        /// <summary>
        /// Switching pages unloads the layers first so the gesture leaves the old container, but
        /// nothing is reloaded; LoadLayers must be called afterwards. Passing the current page does
        /// nothing.
        /// </summary>
        public void Setup(IPageRenderView pageRender)
        {
            if (this.Page != pageRender){
                this.UnloadLayers();
                this.Page = pageRender;
            }
        }

        /// <summary>
        /// Este metodo busca las capas en todos los ensambleados cargados en el proyecto y crea un instancia de cada una
        /// </summary>
        public virtual void InitializeLayers()
        {
            // Only concrete classes implementing IPageLayer are considered. IoCConstruct resolves
            // their constructor dependencies, and a failure for one type is sent as an error
            // system message while the loop continues.
            foreach (var ensamblado in AssembliesUtility.IXVELIOAssemblies){
                var layersType = ensamblado.GetTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(IPageLayer).IsAssignableFrom(type)).ToList();
                
                foreach (var layer in layersType){
                    try{
                        if (Mvx.IoCProvider.IoCConstruct(layer) is IPageLayer capa){
                            this.AddLayer(capa);
                        }
                    }
                    catch (Exception e) {
                        Notification.IxvelioSystemMessage.Create(Notification.SystemMessageType.ErrorApp, e).Send();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the loop above, this overload drops construction errors without reporting them.
        /// </summary>
        private void AddLayer(Type layer)
        {
            try{
                if (Mvx.IoCProvider.IoCConstruct(layer) is IPageLayer capa){
                    this.AddLayer(capa);
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Null is the only input that returns false. LayerManager is assigned before the duplicate
        /// check, so re-adding an existing layer still rebinds it and returns true.
        /// </summary>
        public virtual bool AddLayer(IPageLayer layer)
        {
            if (layer == null){
                return false;
            }
            layer.LayerManager = this;
            
            if (this.ActiveLayers.Contains(layer)){
                return true;
            }
            
            this.ActiveLayers.Add(layer);
            if (this.initialized){
                layer.Load();
            }
            return true;
        }

        /// <summary>
        /// Removal does not unload or dispose the layer.
        /// </summary>
        public virtual bool RemoveLayer(IPageLayer layer)
        {
            return this.ActiveLayers.Remove(layer);
        }
        
        /// <summary>
        /// The initialized guard keeps repeated calls from adding the recognizer twice, and after
        /// disposal nothing loads.
        /// </summary>
        public virtual void LoadLayers()
        {
            if (this.initialized || this.disposed){
                return;
            } 
            this.initialized = true;
            this.longPress.Enabled = true;
            this.Container?.AddGesture(this.longPress);

            var sortedLayers = this.ActiveLayers.OrderBy(arg => arg.Priority);
            foreach (var layer in sortedLayers)
            {
                layer.Load();
            }
        }

        /// <summary>
        /// Layers are unloaded in set order, not by Priority.
        /// </summary>
        public virtual void UnloadLayers()
        {
            if (!this.initialized){
                return;
            }
            this.initialized = false;
            this.longPress.Enabled = false;
            this.Container?.RemoveGesture(this.longPress);
            
            foreach (var layer in this.ActiveLayers){
                layer.Unload();
            }
        }
        /// <summary>
        /// Layers stay in the set after disposal; Dispose clears the set afterwards.
        /// </summary>
        public virtual void DisposeLayers()
        {
            foreach (var layer in this.ActiveLayers){
                layer.Dispose();
            }
        }

        /// <summary>
        /// Forwards the rectangle to every layer, whether or not the layers are loaded.
        /// </summary>
        public void Focus(ICoreRect rect)
        {
            foreach (var layer in this.ActiveLayers){
                layer.Focus(rect);
            }
        }

        /// <summary>
        /// Null when there is no page or render container; in that case the gesture is neither
        /// added nor removed.
        /// </summary>
        public ICoreView Container => this.Page?.RenderContainer?.View;

        private bool initialized;
        private bool disposed;
    }
}
