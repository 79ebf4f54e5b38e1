/*
 * Disposable wrapper that exposes a core view and a generic ExecuteJS call, which returns its T
 * result synchronously.
 */
using System;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;

namespace CyriLia.Framework.Manager.Epub
{
    public interface IEpubView : IDisposable
    {
        ICoreView View { get; }

        T ExecuteJS<T>(string call);
    }
}
