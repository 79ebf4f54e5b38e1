/*
 * The kinds of web-view content, numbered 0 to 3, with Unknown last.
 */
namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    public enum WebViewClassName
    {
        Questionary = 0,
        WebView = 1,
        AudioPlayer = 2,
        Unknown = 3,
    }
}
