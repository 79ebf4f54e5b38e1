namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// An image sub, with the gallery description and interactions of its properties block.
    /// </summary>
    public class Image : Sub
    {
        public string Url { get; set; }

        public ContentMode ContentMode { get; set; }

        public string RichElementName { get; set; }

        public StyleMode Mode { get; set; }

        public Description Description { get; set; }

        public uint BackgroundColor { get; set; }

        public bool Expandable { get; set; }

        public bool Draggable { get; set; }
    }
}
