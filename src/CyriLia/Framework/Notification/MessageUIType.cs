/*
 * Enum of two UI message kinds, around orientation changes.
 */
namespace CyriLia.Framework.Notification
{
    public enum MessageUiType
    {
        WillChangeOrientation,
        DidChangeOrientation
    }
}
