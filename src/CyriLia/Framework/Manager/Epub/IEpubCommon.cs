/*
 * Disposable holder that exposes a single ICoreView through its WebView property.
 */
using System;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Manager.Epub
{
    public interface IEpubCommon : IDisposable
    {
        ICoreView WebView { get; }
    }
}
