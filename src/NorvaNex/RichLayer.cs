/*
 * Shows one rich annotation per page as a layer component. Load gets the page's annotations from
 * the annotation service, creating one when there are none. It brings the first annotation's edit
 * mode and version in line, has the subclass build a component through ComponentInstance, then
 * inserts that component into the layer manager's container and fades it in. The constructor
 * subscribes to the service's visibility and edit-mode events, and only Dispose unsubscribes; both
 * handlers act on every component in the annotations map. Leaving edit mode saves the changed
 * models in one transaction, then calls ShowOptions, then syncs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using CyriLia.Framework.Components.Page.Layers;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;

namespace NorvaNex
{
    public abstract class RichLayer : IPageLayer
    {
        public IPageLayerManager LayerManager { get; set; }
        public LayerPriority Priority { get; set; } = LayerPriority.Window;


        private IAnnotationService annotationService;
        /// <summary>
        /// Each inserted component, mapped to the model it was built from. Only InsertComponent
        /// adds to it and only RemoveViews clears it, so the event handlers reach every component
        /// inserted since the last RemoveViews.
        /// </summary>
        internal Dictionary<ILayerComponent, IRichAnnotationModel> annotations;

        IRepository repository;
        IInstanceService instanceService;

        public RichLayer(IAnnotationService annotationService, IRepository repository, IInstanceService instanceService)
        {
            this.annotationService = annotationService;
            this.repository = repository;
            this.instanceService = instanceService;
            annotations = new Dictionary<ILayerComponent, IRichAnnotationModel>();
            RegisterDelegates();
        }

        protected abstract Task<ILayerComponent> ComponentInstance(IRichAnnotationModel model);

        protected abstract Task ShowOptions(bool status);

        public void Dispose()
        {
            RemoveViews();
            RemoveDelegates();
        }

        private void RegisterDelegates()
        {
            annotationService.RichAnnotationVisibleUpdate += AnnotationServiceRichAnnotationVisibleUpdate;
            annotationService.RichAnnotationEditModeUpdate += EditModeUpdate;
        }



        private void RemoveDelegates()
        {
            annotationService.RichAnnotationVisibleUpdate -= AnnotationServiceRichAnnotationVisibleUpdate;
            annotationService.RichAnnotationEditModeUpdate -= EditModeUpdate;
        }

        /// <summary>
        /// The tasks from ShowComponent are not awaited, so each component starts its fade without
        /// waiting for the one before it.
        /// </summary>
        private void AnnotationServiceRichAnnotationVisibleUpdate(bool status)
        {
            foreach (var component in annotations.Keys)
            {
                ShowComponent(component, status);
            }
        }

        public void Focus(ICoreRect focusRect)
        {
        }

        /// <summary>
        /// Set before the awaits, so calls that overlap return early rather than adding a second
        /// component.
        /// </summary>
        bool layerLoaded = false;
        public async Task Load()
        {
            // A missing container returns before layerLoaded is set, so a later Load can still
            // run. Once the flag is set, only Unload clears it, so a load that stops on a null
            // model or a null component is not retried until then.
            if (LayerManager?.Container == null || layerLoaded)
                return;

            layerLoaded = true;
            var editModeEnabled = annotationService.RichAnnotationEditMode;
            var model = await Annotation();
            if (model == null)
                return;

            var shouldUpdate = false;
            // The stored edit mode is made to match the service's flag, which also sets
            // EnableUserInteraction below. This change and the version change are saved together
            // in one Update call.
            if (model.EditMode != editModeEnabled)
            {
                model.EditMode = editModeEnabled;
                shouldUpdate = true;
            }

            // Under version 1 every loaded model is marked version 1 and saved.
            if (RichAnnotationService.ActiveVersion == Version.Version_1)
            {
                model.Version = 1;
                shouldUpdate = true;
            }

            if (shouldUpdate)
                await model.Update();

            var component = await ComponentInstance(model);
            if (component == null)
                return;

            var status = await InsertComponent(component);
            component.EnableUserInteraction = editModeEnabled;
            await ShowComponent(component, annotationService.RichAnnotationVisible);

            // If the component could not be inserted, it is disposed after the show attempt.
            if (status == true)
                return;

            component?.Dispose();
        }

        /// <summary>
        /// Only the components and the loaded flag are reset. The event subscriptions stay until
        /// Dispose, so edit-mode and visibility events still arrive, and then act on an empty map.
        /// </summary>
        public void Unload()
        {
            RemoveViews();
            layerLoaded = false;
        }

        /// <summary>
        /// Leaving edit mode turns off drawing and saves each edited layer. Models are written in
        /// one transaction. Sync runs only for models no longer in edit mode.
        /// </summary>
        private async void EditModeUpdate(bool status)
        {
            if (status == false)
            {
                RichOptions.RichMode = RichMode.Disabled;
            }
            var models = new List<IRichAnnotationModel>();
            foreach (var component in annotations.Keys)
            {
                var model = component.Model;
                var shouldUpdate = false;

                // A model that is leaving edit mode has its component's changes saved first; any
                // other mismatch only takes the new flag. A model that already matches is left out
                // of the save and the sync, but its component's interaction is still switched.
                if (model.EditMode == true && status == false)
                {
                    component.SaveChanges();
                    shouldUpdate = true;
                } 
                else if (model.EditMode != status)
                {
                    shouldUpdate = true;
                }

                if (shouldUpdate)
                {
                    model.EditMode = status;
                    model.RegisterUpdate();
                    models.Add(model);
                }

                component.EnableUserInteraction = status;
            }
            // The Update calls run only inside InTransaction's callback. The transaction is
            // awaited, so ShowOptions runs after the save has finished.
            await repository.InTransaction(transaction =>
            {
                models.ForEach(m =>
                {
                    m.Update(transaction);
                });
            });

            await ShowOptions(status);

            foreach (var m in models)
            {
                if (m.EditMode != true)
                    await m.SyncNow();
            }
        }


        private async Task<IRichAnnotationModel> Annotation()
        {
            var page = LayerManager.Page.Model;
            // ConfigureAwait(false) lets the rest of this method, AddRichAnnotation included,
            // continue off the caller's context. Load's own awaits are not configured this way.
            var models = await annotationService.RichAnnotations(page).ConfigureAwait(false);
            // A page with no annotation gets one created, so a later load finds it.
            if (models.Count == 0)
            {
                var aux = await annotationService.AddRichAnnotation(page);
                if (aux != null)
                    models.Add(aux);
            }
            // With several annotations, only the first is shown. The result is null when there is
            // none and none could be added.
            return models.FirstOrDefault();
        }

        private async Task ShowComponent(ILayerComponent component, bool status)
        {
            if (status)
            {
               await component.Load();
            }

            var animation = instanceService.Resolve<ICoreViewAnimation>();
            // Hiding fades to 0.01 rather than 0. The layer is unloaded only after the fade ends.
            animation.FloatValue = status ? 1 : 0.01f;
            animation.Type = CoreViewAnimationType.Alpha;

            component.View.ApplyAnimation(animation, 0.3f, 0, null, () =>
            {
                if (status == false)
                {
                    component.Unload();
                }
            });
        }

        private async Task<bool> InsertComponent(ILayerComponent component)
        {
            // Returns false without touching the annotations map when the container is gone, which
            // makes Load dispose the component.
            var container = LayerManager?.Container;
            if (container == null)
                return false;

            await container.PrepareView;

            annotations.Add(component, component.Model);

            // Starts almost invisible. ShowComponent fades it in.
            component.View.Alpha = 0.01f;
            container.AddSubView(component.View);
            component.View.Rect = component.View.FullRect();

            await component.View.PrepareView;
            // Registration happens only after the view is prepared. When the service instance is
            // null, nothing is registered.
            RichAnnotationService.Instance?.Register(component);
            
            return true;
        }

        internal void RemoveViews()
        {
            foreach (var component in annotations.Keys)
            {
                RichAnnotationService.Instance?.Unregister(component);
                var animation = instanceService.Resolve<ICoreViewAnimation>();
                animation.FloatValue = 0.01f;
                animation.Type = CoreViewAnimationType.Alpha;
                component.Dispose();
            }
            // Clearing after the loop rather than inside it keeps the foreach from failing on a
            // changed dictionary.
            annotations.Clear();
        }
    }
}
