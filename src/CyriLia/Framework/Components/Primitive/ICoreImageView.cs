/*
 * A view that shows an ICoreBitmap loaded from a URI, an existing bitmap or a named resource. The
 * shown bitmap is read back through CurrentBitmap and released with Unload.
 */
using System;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Primitive
{	
    public interface ICoreImageView: ICoreView, IDisposable
	{
	    bool AdjustSize { get; set; }

	    bool CacheImagesLoadedInMemory { get; set; }
	    
	    ICoreBitmap CurrentBitmap { get; }
	    
        void Load(string uri, string preferredCacheFile = null);
        void Load(ICoreBitmap bitmap);
        void LoadFromResource(string resourceName);
        void LoadFail();
        
        void Unload();         
	}
}
