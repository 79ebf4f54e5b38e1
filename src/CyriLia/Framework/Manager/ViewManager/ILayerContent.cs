/*
 * Defines a view controller layer that is loaded, unloaded and disposed, plus enums for
 * transitions and context types.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface ILayerContent : ICoreViewController, IDisposable
    {
        Task Load();
        Task Unload();
    }

    public enum LayerTransition
    {
        None,
        Vertical
    }

    /// <summary>
    /// The values are explicit uint numbers: Edicao is 1 and Indefinido is 99999.
    /// </summary>
    public enum ServiceContextType : uint
    {
        Edicao = 1,
        Indefinido = 99999
    }
}
