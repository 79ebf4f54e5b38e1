/*
 * Android version of the notes layer: tapping a pin opens a full-size NoteInfo view inside a
 * framework modal. Its save and delete events hand the annotation to the base SavePin or
 * DeletePin, then close the modal.
 */
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Model;
using IXVELIOPinNotes.Core;
using IXVELIOPinNotes.Droid.Views;
using Android.App;
using Android.Views;
using CyriLia.Framework.Utilities;

namespace IXVELIOPinNotes.Droid
{
    public class NotesLayerDroid : NotesLayer
    {
        protected override void RenderTextBoxNative(IAnnotationModel annnotationModel)
        {
            var view = new NoteInfo(Application.Context.ApplicationContext);
            var modal = NoteService.InstanceService.Resolve<ICoreModal>();
            // The native view group of the modal hosts the editor, sized to match its parent in
            // both directions.
            var coreView = modal.View.NativeView<ViewGroup>();
            view.AnnotationModel = annnotationModel;
            view.DidDeleteAnnotation += ViewOnDidDeleteAnnotation;
            view.DidSaveAnnotation += ViewOnDidSaveAnnotation;

            coreView.AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            var viewService = NoteService.InstanceService.Resolve<IViewService>();
            viewService.PresentModal(modal);
        }

        private void ViewOnDidSaveAnnotation(object sender, IAnnotationModel annotationModel)
        {
            // SavePin is async void, so the modal closes as soon as the save reaches its first
            // await, before it completes.
            SavePin(sender, annotationModel);
            CloseModal();
        }

        private void ViewOnDidDeleteAnnotation(object sender, IAnnotationModel annotationModel)
        {
            DeletePin(sender, annotationModel);
            CloseModal();
        }

        /// <summary>
        /// Closes the modal by sending a back press to the top activity; nothing happens when the
        /// application context does not implement IController.
        /// </summary>
        private void CloseModal()
        {
            if (!(Application.Context is IController iController)) { return; }
            var activity = (Activity)iController.TopController;
            activity.OnBackPressed();
        }
    }
}
