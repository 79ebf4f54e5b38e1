namespace CyriLia.Framework.Components.Reader
{
    /// <summary>
    /// Controls shown above the reader's content (the side menu).
    /// </summary>
    public interface IReaderControlsTop : IReaderControls { }

    /// <summary>
    /// Controls shown below the reader's content.
    /// </summary>
    public interface IReaderControlsBottom : IReaderControls { }
}
