namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// An image cut into Rows x Cols fragments.
    /// </summary>
    public class Fragments : Sub
    {
        public string Url { get; set; }

        public int Rows { get; set; }

        public int Cols { get; set; }
    }
}
