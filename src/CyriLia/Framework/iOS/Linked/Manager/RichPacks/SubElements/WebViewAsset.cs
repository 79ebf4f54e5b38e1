/*
 * Adds a settable Asset string to WebView.
 */
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.iOS.Linked.Manager.RichPacks.SubElements
{
	public class WebViewAsset : WebView
	{
		public string Asset { get; set; }
    }
}
