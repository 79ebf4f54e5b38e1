/*
 * Plain data for a video sub, where unset flags stay false and Url stays null.
 */
namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A video sub.
    /// </summary>
    public class Video : Sub
    {
        public bool AutoPlay { get; set; }

        public bool HideControllers { get; set; }

        public bool Repeat { get; set; }

        public string Url { get; set; }
    }
}
