/*
 * Model for a content layer: numeric id, layer type, frame rectangle and its activity layer.
 */
using CyriLia.Framework.Components.Primitive;
using System;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface IContentLayerModel
    {
        int Id { get; set; }
        Interfaces.ContentLayerType Type { get; set; }
        ICoreRect Frame { get; set; }
        IActivityLayerModel Activity { get; set; }
    }
}
