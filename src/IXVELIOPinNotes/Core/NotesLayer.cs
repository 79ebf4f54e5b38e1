/*
 * Draws one draggable pin image per annotation of the current page over the page container, and
 * keeps the pins and the stored annotations in step. The constructor resolves its services and
 * starts reading the pin-notes config. Load blocks on that read, renders every existing annotation
 * and then listens for long presses and annotation messages. Long press creates a pin, a drag ends
 * by saving the new position, and a tap hands the annotation to the platform subclass's editor.
 * That editor calls back into SavePin or DeletePin. Unload tears the views down and empties the
 * Id-keyed maps that Load refills.
 */
using CyriLia.Framework;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using System;
using System.Linq;
using CyriLia.Framework.Components.Page.Layers;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;

namespace IXVELIOPinNotes.Core
{
    public abstract class NotesLayer : IPageLayer, IDisposable
    {
        /// <summary>
        /// Base pin size, multiplied by the container scale factor and then passed through the
        /// device DPI adjustment in RenderPinView.
        /// </summary>
        private const int PinWidth = 40;
        private const int PinHeight = 46;
        /// <summary>
        /// True only between Load and Unload; RenderPinView attaches a new pin only while it is
        /// set, and disposes it otherwise.
        /// </summary>
        private bool layerActive;
        public IPageLayerManager LayerManager { get; set; }
        private IPageModel PageModel => LayerManager.Page.Model;
        public LayerPriority Priority { get; set; } = LayerPriority.Second;
        /// <summary>
        /// Defaults to true, so pins stay enabled when the config lookup yields nothing usable.
        /// </summary>
        private bool pinNoteEnabled = true;
        private Task setup;
        private IAnnotationService AnnotationService { get; set; }
        private IAuthService AuthService { get; set; }
        private IReaderViewer ReaderViewer { get; set; }
        private IDeviceInfo DeviceInfo { get; set; }
        private IConfigManager ConfigManager { get; set; }
        private IRDPMessageModel MessageModel { get; set; }
        /// <summary>
        /// Both maps are keyed by annotation Id and are filled and emptied together; the views map
        /// also stops RenderPinView drawing the same Id twice.
        /// </summary>
        private Dictionary<int, ICoreView> MapAnnotationsViews { get; set; }
        private Dictionary<int, IAnnotationModel> MapAnnotations { get; set; }

        /// <summary>
        /// Called from a pin's tap handler to open the platform editor for that annotation.
        /// </summary>
        protected abstract void RenderTextBoxNative(IAnnotationModel annotationModel);

        protected NotesLayer()
        {
            MapAnnotationsViews = new Dictionary<int, ICoreView>();
            MapAnnotations = new Dictionary<int, IAnnotationModel>();
            
            // Reads the static set by the NoteService constructor, so that service must exist
            // before any layer is built.
            AnnotationService = NoteService.InstanceService.Resolve<IAnnotationService>();
            AuthService = NoteService.InstanceService.Resolve<IAuthService>();
            ReaderViewer = NoteService.InstanceService.Resolve<IGlobalInstances>().Get<IReaderViewer>();
            MessageModel = NoteService.InstanceService.Resolve<IRDPMessageModel>();
            DeviceInfo = NoteService.InstanceService.Resolve<IDeviceInfo>();
            ConfigManager = NoteService.InstanceService.Resolve<IConfigManager>();
            
            // Load waits for Setup, so the config decides before any pin is drawn.
            setup = Setup();
        }

        private async Task Setup()
        {
            // ConfigureAwait(false) lets Setup finish without the caller's context, which Load
            // blocks with Wait.
            if (await ConfigManager.GetConfig(ConfigType.EnablePinNotes).ConfigureAwait(false) is IConfigModel pinConfig)
            {
                pinNoteEnabled = pinConfig.ValueAsBool;
            }
        }

        private void Handle_UserInteraction(object o)
        {
            // Messages that are not annotation messages are ignored.
            if (o is IRDPMessageModel message && message.Model is IAnnotationModel model)
            {
                switch (message.Type)
                {
                    case MessageModelType.Updated:
                    case MessageModelType.Removed:
                        // Only a deleted model loses its pin; a plain update leaves the current
                        // view untouched.
                        if (model.Deleted)
                        {
                            RemovePinView(model);
                        }
                        break;
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribes before disposing; nulling the field makes a second Dispose do nothing
            // through the null checks.
            MessageModel?.UnSubscribe();
            MessageModel?.Dispose();
            MessageModel = null;
        }

        void IPageLayer.Focus(ICoreRect focusRect)
        {

        }

        public Task Load()
        {
            setup.Wait();
            // With pins disabled the layer stays inactive: no long-press hook, no pins and no
            // message subscription.
            if (!pinNoteEnabled) { return Task.CompletedTask; }
                
            // Set before rendering so the loaded pins are attached to the container instead of
            // disposed.
            layerActive = true;
            LayerManager.OnLongPressGesture += CreateNewPin;
            
            // .Result blocks the calling thread until the page's annotations load. The query runs
            // off the caller's context, which is the UI thread its continuations would wait for.
            var annotations = Task.Run(() => AnnotationService.Annotations(PageModel)).Result;
            foreach (var annotation in annotations)
            {
                RenderPinView(annotation);
            }
            // Subscribes only after the initial pins exist, so removal messages find their views
            // in the map.
            MessageModel.NewMessage += Handle_UserInteraction;
            MessageModel.Subscribe();
            return Task.CompletedTask;
        }

        void IPageLayer.Unload()
        {
            // Cleared first, so a pin that a pending CreateNewPin renders after this point is
            // disposed rather than attached.
            layerActive = false;
            if (MapAnnotationsViews?.Values != null)
            {
                foreach (var view in MapAnnotationsViews?.Values)
                {
                    view.RemoveFromSuperView();
                    view.Dispose();
                }
            }

            LayerManager.OnLongPressGesture -= CreateNewPin;
          
            // Emptying both maps lets the next Load draw every annotation again, because
            // RenderPinView skips Ids already present.
            MapAnnotationsViews?.Clear();
            MapAnnotations?.Clear();
            
            MessageModel.UnSubscribe();
        }
        
        private void RenderPinView(IAnnotationModel annotation)
        {
            // An Id that already has a view is skipped, so repeated messages or loads add no
            // duplicate pins.
            if (MapAnnotationsViews.ContainsKey(annotation.Id)) { return; }
            
            var containerSize = LayerManager.Container.Rect;

            var pinContainer = NoteService.InstanceService.Resolve<ICoreView>();
            var pinViewer = NoteService.InstanceService.Resolve<ICoreImageView>();
            var pinFrame = NoteService.InstanceService.Resolve<ICoreRect>();
            
            var currentSize = LayerManager.Container.Rect;
            // Scale factor is the container width over the width of its rect converted through the
            // parent; e.g. 800 over 400 gives 2, so the pin is DPI-adjusted from 80 by 92.
            var baseSize = LayerManager.Container.Parent.ConvertRect(LayerManager.Container.Rect, null);
            var scaleFactor = (float)currentSize.Width / baseSize.Width;

            pinFrame.Height = (int) DeviceInfo.AdjustDpi(PinHeight * scaleFactor);
            pinFrame.Width = (int) DeviceInfo.AdjustDpi(PinWidth * scaleFactor);
            // Stored fractions become the pin's top-left corner in container pixels; e.g. 0.25 on
            // an 800-wide container gives X = 200.
            pinFrame.X = (int)(annotation.CenterXInPercent * containerSize.Width);
            pinFrame.Y = (int)(annotation.CenterYInPercent * containerSize.Height);

            // The embedded pin image is read afresh for every pin.
            var pinImage = Resource("pin.png");
            
            var pinBitmap = NoteService.InstanceService.Resolve<ICoreBitmap>();
            pinBitmap.Load(pinImage);
            
            pinContainer.Scale = 1f;
            pinContainer.Rect = pinFrame;

            pinViewer.Rect = pinFrame;
            // The image fills its container from the container's own origin, since both share
            // pinFrame's size.
            pinViewer.X = 0;
            pinViewer.Y = 0;
            pinViewer.Name = "IXVELIOPinNote";
            
            pinViewer.Load(pinBitmap);
            pinViewer.UserInteraction = true;

            pinContainer.AddSubView(pinViewer);

            var panGesture = NoteService.InstanceService.Resolve<ICorePanGestureRecognizer>();
            var tapGesture = NoteService.InstanceService.Resolve<ICoreTapGestureRecognizer>();

            // Registered before the gestures are wired and before attaching, so RemovePinView can
            // find this view.
            MapAnnotations[annotation.Id] = annotation;
            MapAnnotationsViews[annotation.Id] = pinContainer;
            
            pinContainer.AddGesture(panGesture);
            panGesture.Handler += gesture =>
            {
                // Each pan event adds its span, and the result is clamped so the whole pin stays
                // inside the container; with width 800 and pin width 40, X stays within 0 to 760.
                pinContainer.X = pinContainer.X + panGesture.Span.X;
                pinContainer.Y = pinContainer.Y + panGesture.Span.Y;
                if (pinContainer.X < 0)
                {
                    pinContainer.X = 0;
                }
                else if (pinContainer.X > LayerManager.Container.Rect.Width - pinContainer.Rect.Width)
                {
                    pinContainer.X = LayerManager.Container.Rect.Width - pinContainer.Rect.Width;
                }

                if (pinContainer.Y < 0)
                {
                    pinContainer.Y = 0;
                }
                else if (pinContainer.Y > LayerManager.Container.Rect.Height - pinContainer.Rect.Height)
                {
                    pinContainer.Y = LayerManager.Container.Rect.Height - pinContainer.Rect.Height;
                }
            };
            
            panGesture.EndGestureListen += async gesture =>
            {
                // An end event without a touch leaves the stored position unchanged.
                var touch = gesture?.Touch;
                if (touch == null) { return; }

                // Stores the top-left corner as a fraction of the container, the same form the
                // frame is built from above, so a reload puts the pin where it was dropped.
                annotation.CenterXInPercent = (float) pinContainer.X / LayerManager.Container.Rect.Width;
                annotation.CenterYInPercent = (float) pinContainer.Y / LayerManager.Container.Rect.Height;
                
                // Register, save locally, then sync; SavePin and DeletePin use the same order.
                annotation.RegisterUpdate();
                await annotation.Update();
                await annotation.SyncNow();
            };
            
            pinContainer.AddGesture(tapGesture);
            tapGesture.Handler += gesture =>
            {
                RenderTextBoxNative(annotation);
            };

            // A pin rendered while the layer is inactive, such as after Unload, is disposed and
            // never shown.
            if (layerActive)
            {
                LayerManager.Container.AddSubView(pinContainer);
            }
            else
            {
                pinContainer?.Dispose();
            }
        }

        /// <summary>
        /// Creates an empty annotation with no points at the long-press location, announces it, and
        /// draws its pin. Any sender that is not a gesture recognizer is ignored.
        /// </summary>
        private async void CreateNewPin(object sender, EventArgs args)
        {
            if (!(sender is ICoreGestureRecognizer gesture)) { return; }
            var location = gesture.Touch;
            var containerSize = LayerManager.Container.Rect;
            var annotation =
                await AnnotationService.CreateAnnotation((ICorePoint)null, (ICorePoint)null, PageModel, "");
            // Fixed offsets are subtracted from the touch before it becomes a fraction; a touch at
            // (423, 220) on an 800 by 600 container gives 400/800 = 0.5 and 200/600 ≈ 0.333.
            annotation.CenterXInPercent = (float)(location.X - 23) / containerSize.Width;
            annotation.CenterYInPercent = (float)(location.Y - 20) / containerSize.Height;

            annotation.RegisterUpdate();
            await annotation.Update();
                
            // Other modules learn of the new annotation through an AnnotationDidCreate message
            // that carries it.
            var messageInteraction =
                NoteService.InstanceService.Resolve<IIxvelioMessageUserInteraction>();
            messageInteraction.Data = annotation;
            messageInteraction.Type = IxvelioMessageUserInteractionType.AnnotationDidCreate;
            messageInteraction.Send();

            RenderPinView(annotation);
        }

        /// <summary>
        /// Reloads the stored annotation by Id and copies only Content from the edited model onto
        /// it before saving and syncing. Stops when the Id is no longer found.
        /// </summary>
        protected async void SavePin(object sender, IAnnotationModel annotationModel)
        {
            var model = await ModelUpdated(annotationModel).ConfigureAwait(false);
            if (model == null) { return; }
            model.Content = annotationModel.Content;
            model.RegisterUpdate();
            await model.Update().ConfigureAwait(false);
            await model.SyncNow().ConfigureAwait(false);
        }

        protected async void DeletePin(object sender, IAnnotationModel annotationModel)
        {
            // The view goes first, so the pin disappears before the reload and save finish.
            RemovePinView(annotationModel);

            var model = await ModelUpdated(annotationModel);
            if (model == null) { return; }

            // Marked deleted rather than removed, so the sync can send the deletion to the server.
            model.Deleted = true;
            model.RegisterUpdate();
            await model.Update();
            await model.SyncNow().ConfigureAwait(false);
        }

        private void RemovePinView(IAnnotationModel annotationModel)
        {
            // A null model or an Id with no view is a no-op, so a later deletion message for an
            // already removed pin is harmless.
            if (annotationModel == null || !MapAnnotationsViews.ContainsKey(annotationModel.Id)) { return; }
            
            var pinView = MapAnnotationsViews[annotationModel.Id];
            pinView.RemoveFromSuperView();
            pinView.Dispose();

            MapAnnotations.Remove(annotationModel.Id);
            MapAnnotationsViews.Remove(annotationModel.Id);
        }

        /// <summary>
        /// Fetches the current stored annotation with the same Id as the given model.
        /// </summary>
        private async Task<IAnnotationModel> ModelUpdated(IAnnotationModel model)
        {
            return await AnnotationService.Annotation(model.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches only this module's own assembly, and takes the first manifest name containing
        /// resouceName. Returns null when none match or lookup throws.
        /// </summary>
        public static System.IO.Stream Resource(string resouceName)
        {
            System.IO.Stream stream = null;
            try
            {
                // The filter leaves only this module's own assembly, so resources of other loaded
                // assemblies are never searched.
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(ass =>
                    ass == typeof(NotesLayer).Assembly))
                {
                    var resourceName = assembly.GetManifestResourceNames().ToList()
                        .Find(s => s.Contains(resouceName));
                    if (!string.IsNullOrEmpty(resourceName))
                    {
                        stream = assembly.GetManifestResourceStream(resourceName);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                stream = null;
            }

            // Copies any other stream type into memory and disposes the original, so callers get a
            // seekable stream they alone own.
            if (stream != null && !(stream is System.IO.MemoryStream))
            {
                var copy = new System.IO.MemoryStream();
                stream.CopyTo(copy);
                stream.Dispose();
                stream = copy;
            }

            // Rewinds, because the copy leaves the position at the end.
            if (stream != null && stream.CanSeek)
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            return stream;
        }
    }
}
