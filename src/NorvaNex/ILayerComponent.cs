/*
 * Declares the contract for an annotation drawing layer. A layer is set up with a model, loaded
 * and unloaded, exposes its polylines and interaction flag, and can save changes or remove the
 * last drawing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using NorvaNex.Draw;

namespace NorvaNex
{
    public interface ILayerComponent : ICoreViewController
    {
        bool EnableUserInteraction { get; set; }
        IRichAnnotationModel Model { get; }
        List<PaintPolyline> Polylines { get; }

        Task Setup(IRichAnnotationModel model);

        Task Load();

        Task Unload();

        void SaveChanges();

        void RemoveLastDraw();
    }
}
