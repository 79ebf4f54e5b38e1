namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// Font, colour (ARGB), size and visibility of a text of a description.
    /// </summary>
    public class FontStyle
    {
        public string Font { get; set; }

        public uint Color { get; set; }

        public bool Hidden { get; set; }

        public int Size { get; set; }
    }
}
