/*
 * Delegate type for handlers that receive a single Sub element.
 */
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.ViewModels
{
	public delegate void SubElementHandler(Sub sub);
}
