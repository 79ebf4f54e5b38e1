/*
 * Declares a plugin that carries the annotation model and a RichAnnotationPluginCommon instance.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Model;
using NorvaNex;

namespace NorvaNex
{
    public interface IRichAnnotationPlugin : ICDVPlugin
    {
        IRichAnnotationModel Model { get; set; }
        RichAnnotationPluginCommon Common
        {
            get; set;
        }
    }
}
