/*
 * A progress view with no value, switched on and off through IsRunning and styled dark or light.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{	
	public interface ICoreInfiniteProgressView: ICoreView, IDisposable
	{
        bool IsRunning { get; set; }

        void SetDarkStyle();

        void SetLightStyle();        
	}
}
