/*
 * A disposable container that takes its controller through Initialize and its root view through
 * RootContent. TController is contravariant, so a container for a base controller type fits where
 * a derived one is expected.
 */
using System;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Reader
{
	public interface IReaderContainer<in TController>: IDisposable
	{		
		void Initialize(TController controller);

		void RootContent(ICoreView content);

		T NativeElement<T>();

		bool ProcessNativeElement<T>(T element);
	}
}
