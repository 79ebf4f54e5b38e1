/*
 * Supplies the Android pieces of the rich layer: the component for each annotation and the options
 * panel. ComponentInstance picks the legacy or current component by
 * RichAnnotationService.ActiveVersion and awaits its Setup before handing it back. Under
 * Version_1, showing options opens the legacy edit modal for the first annotation. Otherwise one
 * RichAnnotationOptions fragment, held in a static field shared by every instance, is added to the
 * activity's content view by ShowOptions and removed by HiddenOptions. Both look for the activity
 * in the static Activity property first and then in the application's ActiveFragment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using NorvaNex.Android.Views;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Linq;
using Android.Webkit;
using Android.Widget;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using NorvaNex.Bootstrap;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager;

namespace NorvaNex.Android
{
    /// <summary>
    /// Preserve with AllMembers keeps the linker from stripping members that are only reached by
    /// reflection.
    /// </summary>
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public class RichLayer : NorvaNex.RichLayer
    {
        public static global::Android.App.Activity Activity { get; set; }


        /// <summary>
        /// The options fragment now on screen, or null when none is shown; the instance ShowOptions
        /// checks it so a second fragment is not added.
        /// </summary>
        private static RichAnnotationOptions richOptionsFragment;

        public RichLayer(IAnnotationService annotationService, IRepository repository, IInstanceService instanceService) : base(annotationService, repository, instanceService)
        {

        }

        protected override async Task<ILayerComponent> ComponentInstance(IRichAnnotationModel model)
        {
            ILayerComponent component;

            // The version is read on each call, so components made before and after a version
            // switch can differ in type.
            if (RichAnnotationService.ActiveVersion == NorvaNex.Version.Version_1)
            {
                component = new LayerComponentAndroidLegacy();
            }
            else
            {
                component = new LayerComponentAndroid();
            }
            await component.Setup(model);
            return component;
        }

        /// <summary>
        /// A status of true shows the options and false hides them; in legacy mode a false status
        /// does nothing.
        /// </summary>
        protected override async Task ShowOptions(bool status)
        {
            if(RichAnnotationService.ActiveVersion == NorvaNex.Version.Version_1)
            {
                if (!status)
                {
                    return;
                }

                var editPage = new LayerEditModalAndroidLegacy();
                var plugin = new RichAnnotationPluginLegacy();

                // FirstOrDefault gives null when there are no annotations, and that null is passed
                // on as it is.
                var annotation = annotations.Values.FirstOrDefault();
                await NorvaNex.RichLayerLegacy.LegacyEditAnnotation(this, editPage, plugin, annotation);
                return;
            }
            
            // A true status while a fragment is already shown does nothing.
            if (status && richOptionsFragment == null)
            {
                await ShowOptions().ConfigureAwait(false);
            }
            else if (!status)
            {
                await HiddenOptions().ConfigureAwait(false);
            }
        }

        public static Task HiddenOptions()
        {
            if (richOptionsFragment == null)
            {
                return Task.CompletedTask;
            }

            var activity = Activity;
            if (activity == null)
            {
                // Falls back to the application's ActiveFragment when no Activity has been set.
                var appContext = global::Android.App.Application.Context.ApplicationContext as CyriLia.Framework.Interfaces.Android.Activity.IIxvelioApplication;
                activity = appContext.ActiveFragment;
            }

            if (activity == null)
            {
                return Task.CompletedTask;
            }

            var manager = activity.FragmentManager;

            var transaction = manager.BeginTransaction();
            transaction.Remove(richOptionsFragment);

            transaction.Commit();

            // Clearing the field after the commit lets the next show create a fresh fragment.
            richOptionsFragment = null;

            return Task.CompletedTask;
        }

        public static Task ShowOptions()
        {
            var activity = Activity;
            if (activity == null)
            {
                var appContext = global::Android.App.Application.Context.ApplicationContext as CyriLia.Framework.Interfaces.Android.Activity.IIxvelioApplication;
                activity = appContext.ActiveFragment;
            }

            if (activity == null)
            {
                return Task.CompletedTask;
            }

            // Android's Content id is the activity's root content view, so the fragment is laid
            // over the whole screen content.
            var view = activity.Window.DecorView.FindViewById(global::Android.Resource.Id.Content);
            richOptionsFragment = new RichAnnotationOptions();
            var manager = activity.FragmentManager;

            var transaction = manager.BeginTransaction();

            // A view with no id (-1) is given one, because the transaction needs a container id to
            // add the fragment into.
            if (view.Id == -1)
            {
                view.Id = 111;
            }

            // The fade transition applies to this add.
            transaction.Add(view.Id, richOptionsFragment)
                .SetTransition((int)global::Android.App.FragmentTransit.FragmentFade);

            transaction.Commit();

            return Task.CompletedTask;
        }
    }
}
