/*
 * Contract for a context menu entry: image, text, action handler and a typed native item.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{
    public interface ICoreContextMenuItem
    {
        ICoreImageView Image { get; set; }

        string Text { get; set; }

        T NativeItem<T>();

        Action Handler { get; set; }
    }
}
