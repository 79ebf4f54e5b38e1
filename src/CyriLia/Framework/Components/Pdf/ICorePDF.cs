namespace CyriLia.Framework.Components.Pdf
{
    using global::CyriLia.Framework.Components.Primitive;

    /// <summary>
    /// A view that shows one PDF page: the view itself plus the PDF work (load, render, select,
    /// highlights) that it hands on to its maker.
    /// </summary>
    public interface ICorePDF : ICoreView, ICorePdfMaker
    {
    }
}
