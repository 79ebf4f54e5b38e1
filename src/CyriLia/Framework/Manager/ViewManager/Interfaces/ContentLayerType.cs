/*
 * Lists the kinds of content layer; Undefined comes first, so it has the value 0.
 */
namespace CyriLia.Framework.Manager.ViewManager.Interfaces
{
    public enum ContentLayerType
    {
        Undefined, IxvelioEdition, WebContent
    }
}
