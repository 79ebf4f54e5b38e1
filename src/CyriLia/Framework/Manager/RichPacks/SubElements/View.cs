namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A plain container sub. Nothing derives from it: the page utilities match element types
    /// both ways, so a subclass of View would be built as a view.
    /// </summary>
    public class View : Sub
    {
        public bool Expanded { get; set; }
    }
}
