namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A text sub, identified by its UID.
    /// </summary>
    public class Text : Sub
    {
        public string UID { get; set; }
    }
}
