/*
 * Declares a disposable bitmap cache looked up by hash strings. It supports adding, removal by
 * bitmap or by hash, lookup, a presence check and a full clean.
 */
using System;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Manager.Cache
{
    public interface IMemoryCache : IDisposable
    {
        void CleanCache();

        void AddBitmap(ICoreBitmap bitmap);

        void RemoveBitmap(ICoreBitmap bitmap);

        void RemoveBitmap(string bitmapHash);

        ICoreBitmap Bitmap(string hash);

        bool HasBitamp(string hash);
    }
}
