/*
 * Disposable reader view model holding an IEditionModel, an IReaderViewer, top and bottom reader
 * controls and its supported orientations, all settable.
 */
namespace CyriLia.Framework.ViewModels
{
    using System;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Components.Reader;
    using CyriLia.Framework.Model;
    using CyriLia.Framework.Utilities.Enum;

    public interface IReaderViewModel : ICoreViewController, IDisposable
    {
        IEditionModel Edition { get; set; }
        IReaderViewer Reader { get; set; }
        IReaderControlsBottom ReaderControlsBottom { get; set; }
        IReaderControlsTop ReaderControlsTop { get; set; }
        InterfaceOrientation SupportedOrientations { get; set; }
    }
}
