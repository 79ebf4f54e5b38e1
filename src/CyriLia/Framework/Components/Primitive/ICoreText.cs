/*
 * A text view with read-write text and font size, plus a flag to show the text as a password.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{	
	public interface ICoreText: ICoreView, IDisposable
	{		
		string Text            { get; set; }

		float  FontSize        { get; set; }

	    bool IsPassword { get; set; }
	}
}
