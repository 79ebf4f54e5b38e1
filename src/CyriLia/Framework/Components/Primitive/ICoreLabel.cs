/*
 * A text view whose text, font size, color string and CoreLabelAlignment are all read-write
 * properties.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{	
    public interface ICoreLabel: ICoreView, IDisposable
	{
        float FontSize { get; set; }

        string Text { get; set; }

        string TextColor { get; set; }

        CoreLabelAlignment Alignment { get; set; }
	}
}
