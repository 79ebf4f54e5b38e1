/*
 * Contract for mapping sub type strings, subs or types to page elements, reusing elements and
 * clearing their cache.
 */
using System;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Components.Page
{
    public interface IPageUtilities
    {
        Sub SubFromString(string subType);

        IElementBase ElementFromSub(ISub subType);

        IElementBase ElementFromSub(Type type);

        void ReuseElement(IElementBase element);

        void CleanCache();
    }
}
