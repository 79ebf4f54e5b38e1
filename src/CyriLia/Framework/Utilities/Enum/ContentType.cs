/*
 * Content kinds; Undefined is 0 and so the value an unset field holds.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum ContentType
    {
        Undefined,
        Ixvelio,
        Video,
        Epub,
        Html,
        VideoConference,
        Pdf,
        Normal,
        Controlled,
        Tablet
    }
}
