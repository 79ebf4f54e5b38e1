/*
 * Response statuses numbered explicitly 0 to 9, with NO_RESULT at 0 and OK at 1, passed to
 * ICDVPlugin.ResponseWithStatus.
 */
namespace CyriLia.Framework.Components.ServicesBridge.Models
{
    public enum CDVResponseStatus
    {
        NO_RESULT = 0,
        OK = 1,
        CLASS_NOT_FOUND_EXCEPTION = 2,
        ILLEGAL_ACCESS_EXCEPTION = 3,
        INSTANTIATION_EXCEPTION = 4,
        MALFORMED_URL_EXCEPTION = 5,
        IO_EXCEPTION = 6,
        INVALID_ACTION = 7,
        JSON_EXCEPTION = 8,
        ERROR = 9
    }
}
