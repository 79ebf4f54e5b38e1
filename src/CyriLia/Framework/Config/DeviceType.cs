/*
 * Device kinds numbered 0 to 8, mixing platforms with the Phone and Tablet form factors.
 */
namespace CyriLia.Framework.Config
{
    public enum DeviceType
    {
        iOS = 0,
        Android = 1,
        Desktop = 2,
        WindowsPhone8 = 3,
        WindowsPhoneRt = 4,
        WindowsRt = 5,
        WindowsUap = 6,
        Phone = 7,
        Tablet = 8
    }
}
