namespace CyriLia.Framework.Components.Reader
{
    /// <summary>
    /// Placement of the reader toolbar.
    /// </summary>
    public enum ToolbarType
    {
        /// <summary>
        /// The top side toolbar.
        /// </summary>
        Top,

        /// <summary>
        /// The side toolbar.
        /// </summary>
        Side
    }
}
