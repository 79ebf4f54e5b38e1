namespace CyriLia.Framework.Net
{
    /// <summary>
    /// Start request types.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// The in memory.
        /// </summary>
        InMemory,

        /// <summary>
        /// The in disk.
        /// </summary>
        InDisk,

        /// <summary>
        /// The request type will be get according to file size.
        /// </summary>
        Undefined
    }
}
