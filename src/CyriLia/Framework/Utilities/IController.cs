/*
 * Exposes TopController as a read-only, untyped object that callers must cast.
 */
namespace CyriLia.Framework.Utilities
{
    public interface IController
    {
        object TopController { get; }
    }
}
