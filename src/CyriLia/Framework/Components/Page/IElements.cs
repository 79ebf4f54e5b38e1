namespace CyriLia.Framework.Components.Page
{
    /// <summary>
    /// One marker per kind of page element, each the contract its element registers under, so
    /// PageUtilities resolves the element for a sub by its kind.
    /// </summary>
    public interface IElementImage : IElementBase { }

    public interface IElementScroll : IElementBase { }

    public interface IElementWebView : IElementBase { }

    public interface IElementVideo : IElementBase { }

    public interface IElementView : IElementBase { }

    public interface IElementPageReference : IElementBase { }

    public interface IElementStopMotion : IElementBase { }

    public interface IElementFragment : IElementBase { }

    public interface IElementPDF : IElementBase { }

    public interface IElementPdfAsset : IElementBase { }

    public interface IElementTap : IElementBase { }

    public interface IElementText : IElementBase { }

    public interface IElementStateContainer : IElementBase { }
}
