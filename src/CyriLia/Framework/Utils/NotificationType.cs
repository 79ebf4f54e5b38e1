/*
 * Enum of three notification kinds for edition download, delete, open.
 */
namespace CyriLia.Framework.Utils
{
    public enum NotificationType
    {
        EditionCancelDownload,
        EditionDelete,
        EditionOpen
    }
}
