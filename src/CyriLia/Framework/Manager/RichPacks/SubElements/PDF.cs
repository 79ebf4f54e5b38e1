namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A PDF file shown as a sub; Url may end in "#page".
    /// </summary>
    public class PDF : Sub
    {
        public string Url { get; set; }
    }
}
