/*
 * Couples a learning-player web view to native content display through an
 * ILearningPlayerPluginCommon resolved from MvvmCross. Besides forwarding Cordova commands, it
 * exposes layout values (margins, width, indices) read live from common. It also exposes four
 * callback properties stored on common, so handlers set through this plugin are the ones common
 * holds. Content info can also be requested natively, by index or by JSON, and comes back as a
 * Task. Unlike the sibling plugins, Dispose here releases common before the base disposal runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Org.Apache.Cordova;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Models;
using String = System.String;

namespace CyriLia.Framework.Plugins
{
    [Register("LearningPlayerCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(ILearningPlayerPlugin))]
    public class LearningPlayerCordovaPlugin : CdvPlugin, ILearningPlayerPluginService<ICDVCommand>
    {
        private ILearningPlayerPluginCommon common;

        public LearningPlayerCordovaPlugin() => this.InitialisePlugin();

        public LearningPlayerCordovaPlugin(IntPtr handle, Android.Runtime.JniHandleOwnership jniHandle) : base(handle, jniHandle) => this.InitialisePlugin();


        /// <summary>
        /// Common is unlinked and disposed first, then the base plugin. The field is null
        /// afterwards, so every property and method below would dereference null if used after
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(this.common != null)
            {
                this.common.plugin = null;
                this.common?.Dispose();
                this.common = null;
            }
            
            base.Dispose(disposing);
        }
        
        public void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<ILearningPlayerPluginCommon>();
            this.common.plugin = this;
        }

        /// <summary>
        /// These getters cache nothing: each read goes to common and reflects whatever it holds at
        /// that moment.
        /// </summary>
        public int MarginTop => this.common.MarginTop;

        public int MarginBottom => this.common.MarginBottom;

        public int MarginLeft => this.common.MarginLeft;

        public int MarginRight => this.common.MarginRight;

        public int Width => this.common.Width;

        public int TotalIndex => this.common.TotalIndex;

        public int CurrentIndex => this.common.CurrentIndex;

        public Boolean ContentManager => this.common.ContentManager;

        /// <summary>
        /// Setting this stores the delegate on common, not here, and reading it returns common's
        /// current delegate.
        /// </summary>
        public Action ConfigUpdated
        {
            get => this.common.ConfigUpdated;
            set => this.common.ConfigUpdated = value;
        }

        public Action<ICoreRect> ShowOrHideContent
        {
            get => this.common.ShowOrHideContent;
            set => this.common.ShowOrHideContent = value;
        }

        public Action<int> RequestContent
        {
            get => this.common.RequestContent;
            set => this.common.RequestContent = value;
        }

        public Action<List<ICoreViewAnimation>> RequestAnimation
        {
            get => this.common.RequestAnimation;
            set => this.common.RequestAnimation = value;
        }

        public void ContentInfo(ICDVCommand command) => this.common.ContentInfo(command);

        public void ContentInfoRequestHandler(ICDVCommand command) => this.common.ContentInfoRequestHandler(command);

        public void Setup(ICDVCommand command) => this.common.Setup(command);

        public void ShowOrHide(ICDVCommand command) => this.common.ShowOrHide(command);

        public void ShowContent(ICDVCommand command) => this.common.ShowContent(command);
        
        public void ActiveContentHandler(ICDVCommand command) => this.common.ActiveContentHandler(command);

        public void RegisterActiveOffer(ICDVCommand command) => this.common.RegisterActiveOffer(command);

        /// <summary>
        /// The two overloads request content by an integer index or by a JSON string. Both return
        /// common's Task unchanged, so awaiting callers see its result or fault.
        /// </summary>
        public Task<T> RequestContentInfo<T>(int contentIndex) => this.common.RequestContentInfo<T>(contentIndex);

        public Task<T> RequestContentInfo<T>(String contentJson) => this.common.RequestContentInfo<T>(contentJson);

        public void ActiveContentIndex(int index) => this.common.ActiveContentIndex(index);

        /// <summary>
        /// Passes all three arguments straight to CdvPlugin.Execute, keeping the base dispatch.
        /// </summary>
        public override bool Execute(string p0, string p1, CallbackContext p2) => base.Execute(p0, p1, p2);

        public void RegisterInteraction(ICDVCommand command) => this.common.RegisterInteraction(command);

        public void Animate(ICDVCommand command) => this.common.Animate(command);

        /// <summary>
        /// Lower-case alias that reaches the same common.RegisterInteraction as the method above.
        /// </summary>
        [Obsolete]
        public void registerInteraction(ICDVCommand command) => this.common.RegisterInteraction(command);
    }
}
