/*
 * Bridges list-related Cordova calls to an ICustomListsPluginCommon resolved through MvvmCross.
 * These cover publishers, authors, interests, reading history, most read, new releases and
 * user-made lists. Every public command method is a one-line pass-through: the ICDVCommand arrives
 * here, and the common object does the work and any reply. Construction resolves common and links
 * it back to this plugin. Dispose runs the base disposal, then breaks the link, disposes common
 * and clears the field.
 */
using System;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Plugins
{
    /// <summary>
    /// Register sets the Java name the type is exposed under. Preserve(AllMembers = true) keeps
    /// every member through linking, even though no managed code here calls the command methods.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true), Android.Runtime.Register("CustomListPlugin")]
    [InstanceIoC(SpecificType = typeof(ICustomListsPlugin))]
    public class CustomListsCordovaPlugin : CdvPlugin, ICustomListsPluginServices<ICDVCommand>
    {
        /// <summary>
        /// Holds the shared implementation. It is null before InitialisePlugin and after Dispose,
        /// and every forwarding method needs it set.
        /// </summary>
        private ICustomListsPluginCommon common;
        
        public CustomListsCordovaPlugin() => this.InitialisePlugin();

        public CustomListsCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) =>
            this.InitialisePlugin();

        /// <summary>
        /// Method to handle plugin destruction event
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            // Returns early when common is already null, so a repeated Dispose does nothing beyond
            // the base call.
            if (this.common == null) 
                return;
            
            // The back-reference is cleared first so common no longer holds this disposed plugin.
            this.common.plugin = null;
            this.common?.Dispose();
            this.common = null;
        }

        private void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<ICustomListsPluginCommon>();
            this.common.plugin = this;
        }

        /// <summary>
        /// Publisher queries come in private and public pairs. Each side calls its own common
        /// method, and any difference between them lies there.
        /// </summary>
        public void PrivatePublishersByCategory(ICDVCommand command) => this.common.PrivatePublishersByCategory(command);
        public void PublicPublishersByCategory(ICDVCommand command) =>  this.common.PublicPublishersByCategory(command);

        public void ContinueReadingList(ICDVCommand command) => this.common.ContinueReadingList(command);

        public void GetHistoryReadingById(ICDVCommand command) => this.common.GetHistoryReadingById(command);

        public void InterestsList(ICDVCommand command) => this.common.InterestsList(command);

        public void MostReadList(ICDVCommand command) => this.common.MostReadList(command);

        public void NewReleasesList(ICDVCommand command) => this.common.NewReleasesList(command);

        /// <summary>
        /// The personalised-list operations (create, update, delete, remove editions, list all,
        /// fetch one) are direct forwards, so argument checks and results come from common.
        /// </summary>
        public void CreateUserPersonalizedList(ICDVCommand command) => this.common.CreateUserPersonalizedList(command);
        public void UpdateUserPersonalizedList(ICDVCommand command) => this.common.UpdateUserPersonalizedList(command);
        public void DeleteUserPersonalizedList(ICDVCommand command) => this.common.DeleteUserPersonalizedList(command);
        public void RemoveEditionsUserPersonalizedList(ICDVCommand command) => this.common.RemoveEditionsUserPersonalizedList(command);
        public void UserPersonalizedLists(ICDVCommand command) => this.common.UserPersonalizedLists(command);
        public void UserPersonalizedList(ICDVCommand command) => this.common.UserPersonalizedList(command);

        public void PublicAuthors(ICDVCommand command) => this.common.PublicAuthors(command);

        public void PrivateAuthors(ICDVCommand command) => this.common.PrivateAuthors(command);
        
        public void PublicAuthorsByCategory(ICDVCommand command) => this.common.PublicAuthorsByCategory(command);
        public void PrivateAuthorsByCategory(ICDVCommand command) => this.common.PrivateAuthorsByCategory(command);
        
        public void PublicTopAuthors(ICDVCommand command) => this.common.PublicTopAuthors(command);

        public void PrivateTopAuthors(ICDVCommand command) => this.common.PrivateTopAuthors(command);

        public void PublicPublishers(ICDVCommand command) => this.common.PublicPublishers(command);

        public void PrivatePublishers(ICDVCommand command) => this.common.PrivatePublishers(command);

        public void PostInterests(ICDVCommand command) => this.common.PostInterests(command);

        public void UpdateInterests(ICDVCommand command) => this.common.UpdateInterests(command);

        public void PublishersFromInterests(ICDVCommand command) => this.common.PublishersFromInterests(command);

        public void AuthorsFromInterests(ICDVCommand command) => this.common.AuthorsFromInterests(command);

        public void ChangeUserListName(ICDVCommand command) => this.common.ChangeUserListName(command);
    }
}
