/*
 * Android Cordova plugin, registered with Java under PluginName, that hands every incoming command
 * to a LibraryPluginCommon created with itself as the plugin used for replies. Both constructors
 * run Setup, so the helper exists whether the object is built from managed code or wrapped from an
 * existing Java handle.
 */
using Android.Runtime;
using Cordova;
using Library.Api.Plugin;
using CyriLia.Framework;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace Library.Api.Android.Plugin
{
    [Preserve(AllMembers = true), Register(LibraryCordovaPlugin.PluginName)]
    [IxvelioModuleAttributeIoC(SpecificType = typeof(LibraryCordovaPlugin))]
    public class LibraryCordovaPlugin : Cordova.Droid.CdvPlugin, ICDVPlugin

    {
        public const string PluginName = "LibraryApiPlugin";

        LibraryPluginCommon Common { get; set; }

        public LibraryCordovaPlugin()
        {
            Setup();
        }

        public LibraryCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            Setup();
        }
        void Setup()
        {
            Common = new LibraryPluginCommon(this);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The helper is disposed after the base plugin and then dropped.
            Common?.Dispose();
            Common = null;
        }

        public void Process(ICDVCommand command)
        {
            Common.Process(command);
        }
    }
}
