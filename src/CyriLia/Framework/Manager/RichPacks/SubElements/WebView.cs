namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A web page shown as a sub.
    /// </summary>
    public class WebView : Sub
    {
        public bool ScalesPageToFit { get; set; }

        public WebViewClassName ClassName { get; set; }

        public string Url { get; set; }
    }
}
