namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A numbered file of a sub, such as a frame of a stop-motion image.
    /// </summary>
    public class FileRef
    {
        public int Id { get; set; }

        public string Url { get; set; }
    }
}
