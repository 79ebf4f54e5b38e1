/*
 * Download order states; Ordered is 0, so an unset status reads as Ordered.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum DownloadOrderStatus
    {
        Ordered, Failed, WaitingTicketValidation, Finished
    }
}
