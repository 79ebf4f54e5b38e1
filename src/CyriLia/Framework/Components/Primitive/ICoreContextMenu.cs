/*
 * Contract for a disposable context menu attached to a core view, with items that can be added and
 * removed, shown and hidden.
 */
using System;
using CyriLia.Framework.Components.Page;

namespace CyriLia.Framework.Components.Primitive
{
    public interface ICoreContextMenu : IDisposable
    {
        void AddToView(ICoreView view);

        void AddItem(ICoreContextMenuItem item);

        void RemoveItem(ICoreContextMenuItem item);

        void Show();

        void Hide();
    }
}
