/*
 * The forms a bridge request result can take, numbered 0 to 3.
 */
namespace CyriLia.Framework.Manager.BridgeServices
{
    public enum RequestResultType
    {
        Content = 0,
        Path = 1,
        Base64 = 2,
        UnzippedPath =  3
    }
}
