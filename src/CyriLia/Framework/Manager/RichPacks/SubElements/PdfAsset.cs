namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A page of an edition PDF asset, used as the page layout.
    /// </summary>
    public class PdfAsset : Sub
    {
        public string Asset { get; set; }

        public int Page { get; set; }
    }
}
