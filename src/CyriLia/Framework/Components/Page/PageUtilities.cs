/*
 * Maps rich pack sub types to element instances and pools those instances for reuse.
 * ElementFromSub tests the sub type against an ordered chain of types and asks CreateElement for
 * the matching element interface. CreateElement first takes a pooled instance of the concrete type
 * recorded for that interface, otherwise it resolves one from the MvvmCross IoC container and
 * records its concrete type. ReuseElement detaches elements and returns them to the pool, and
 * CleanCache disposes everything pooled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Manager.RichPacks.Events;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Components.Page
{
	[LazySingletonIoC]
	public class PageUtilities : IPageUtilities
	{
	    /// <summary>
	    /// Free elements keyed by their concrete runtime type.
	    /// </summary>
	    private readonly ConcurrentDictionary<Type, HashSet<IElementBase>> cacheElements;
		/// <summary>
		/// Maps an element interface to the concrete type first resolved for it. Pooled elements
		/// can be reached only after one resolution has recorded this mapping.
		/// </summary>
		private readonly ConcurrentDictionary<Type, Type> typeMap;


        public PageUtilities()
        {
            cacheElements = new ConcurrentDictionary<Type, HashSet<IElementBase>>();
            typeMap = new ConcurrentDictionary<Type, Type>();
        }

		public virtual Sub SubFromString(string subType)
		{
            return null;
		}

	    /// <summary>
	    /// The first matching entry wins, so order matters for a type related to several entries. A
	    /// type that matches none gives null.
	    /// </summary>
	    public virtual IElementBase ElementFromSub(Type type)
	    {
	        IElementBase element = null;

	        if (IsAssignable(typeof(Image), type))
	        {
	            element = this.CreateElement<IElementImage>();
	        }
	        else if (IsAssignable(typeof(Scroll), type))
	        {
	            element = this.CreateElement<IElementScroll>();
	        }
	        else if (IsAssignable(typeof(WebView), type))
	        {
	            element = this.CreateElement<IElementWebView>();
	        }
	        else if (IsAssignable(typeof(Manager.RichPacks.SubElements.Video), type))
	        {
	            element = this.CreateElement<IElementVideo>();
	        }
	        else if (IsAssignable(typeof(View), type))
	        {
	            element = this.CreateElement<IElementView>();
	        }
	        else if (IsAssignable(typeof(PageReference), type))
	        {
	            element = this.CreateElement<IElementPageReference>();
	        }
	        else if (IsAssignable(typeof(Image360), type))
	        {
	            element = this.CreateElement<IElementStopMotion>();
	        }
	        else if (IsAssignable(typeof(Fragments), type))
	        {
	            element = this.CreateElement<IElementFragment>();
	        }
	        else if (IsAssignable(typeof(Manager.RichPacks.SubElements.PDF), type))
	        {
	            element = this.CreateElement<IElementPDF>();
	        }
	        else if (IsAssignable(typeof(PdfAsset), type))
	        {
	            element = this.CreateElement<IElementPdfAsset>();
	        }
	        else if (IsAssignable(typeof(Tap), type))
	        {
	            element = this.CreateElement<IElementTap>();
	        }
	        else if (IsAssignable(typeof(Text), type))
	        {
	            element = this.CreateElement<IElementText>();
	        }
	        else if (IsAssignable(typeof(StateContainer), type))
	        {
	            element = this.CreateElement<IElementStateContainer>();
	        }

	        return element;
	    }

	    public IElementBase ElementFromSub(ISub subType)
	    {
	        return ElementFromSub(subType.GetType());
	    }

	    /// <summary>
	    /// True when either type derives from or implements the other.
	    /// </summary>
	    private bool IsAssignable(Type t1, Type t2)
		{
			return t1.IsAssignableFrom(t2) || t2.IsAssignableFrom(t1);
		}

	    /// <summary>
	    /// A pool hit removes the instance from its set and returns it. On a miss it resolves a new
	    /// one, or returns null when T is not registered.
	    /// </summary>
	    public T CreateElement<T>() where T : class, IElementBase
	    {
	        var tElem = typeof(T);
	        Type type = null;
	        IElementBase elem = null;

            typeMap.TryGetValue(tElem, out type);
            if (type != null && cacheElements.ContainsKey(type))
	        {
	            cacheElements.TryGetValue(type, out HashSet<IElementBase> cell);
	            if (cell != null && cell.Count > 0)
	            {
                    elem = cell.First();
	                cell.Remove(elem);
                }
	        }

	        if (elem != null)
	        {
                return (T)elem;
	        }

            if (!Mvx.IoCProvider.CanResolve<T>())
	        {
	            return default(T);
	        }

            elem = (IElementBase)Mvx.IoCProvider.Resolve<T>();

            // Only the first resolved concrete type is kept for each interface.
            if (!typeMap.ContainsKey(tElem))
            {
                typeMap.TryAdd(tElem, elem.GetType());
            }

            return (T)elem;
	    }

        /// <summary>
        /// Detaches the view and resets alpha to 1, undoing values such as the 0.01 given to tap
        /// regions. The HashSet keeps an element from being pooled twice.
        /// </summary>
        public void ReuseElement(IElementBase element)
        {
            if (element == null)
            {
                return;
            }

            var type = element.GetType();
            HashSet<IElementBase> freeCell = null;
            element.View.RemoveFromSuperView();
            element.View.Alpha = 1;
            cacheElements.TryGetValue(type, out freeCell);

            if (freeCell == null)
            {
                freeCell = new HashSet<IElementBase>();
                cacheElements.TryAdd(type, freeCell);
            }

            if (!freeCell.Contains(element))
            {
                freeCell.Add(element);
            }
        }

        /// <summary>
        /// Disposes every pooled element and then empties the pool. The interface-to-type map is
        /// kept.
        /// </summary>
        public void CleanCache()
        {
            cacheElements.Values.ToList().ForEach(bases => bases.ToList().ForEach(elem => elem.Dispose()));
            cacheElements.Clear();
        }
	}
}
