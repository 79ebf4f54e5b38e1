/*
 * Scroll state and callbacks exposed as Action properties rather than events, so assigning one
 * replaces the previous delegate. ScrollTo is itself a settable delegate taking a point and an
 * animate flag. Unlike ICoreScroll, VisibleArea can be set here.
 */
using System;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.PrimitiveBridge
{
    public interface ICoreScrollBridge
    {
        Action ScrollDidScroll     { get; set; }	
        Action ScrollDidEndScroll  { get; set; }	
        Action ScrollStartDrag     { get; set; }	
        Action<bool> ScrollEndDrag { get; set; }	
        Action ScrollEndZoom       { get; set; }

        Action<ICorePoint, bool> ScrollTo { get; set; }

        ICorePoint ContentOffSet   { get; }
        ICoreSize  ContentSize     { get; set; }
        ICoreRect  VisibleArea     { get; set; }

        bool ScrollEnabled         { get; set; }
        bool PagingEnabled         { get; set; }

        float ScrollZoom           { get; set; }
    }
}
