/*
 * Declares a modal that is initialized with an annotation model and plugin, and exposes a callback
 * for when its view is about to disappear.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;

namespace NorvaNex
{
    public interface ILayerModalComponent : ICoreModal 
    {
        Task Init(IRichAnnotationModel model, IRichAnnotationPlugin plugin);

        Action ViewWillDisappear { get; set; }
    }
}
