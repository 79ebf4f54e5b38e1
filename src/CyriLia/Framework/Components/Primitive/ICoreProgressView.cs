/*
 * A view that shows a single integer Progress value, readable and writable.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{	
	public interface ICoreProgressView: ICoreView, IDisposable
	{
        int Progress { get; set; }
	}
}
