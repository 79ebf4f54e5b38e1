/*
 * Store kinds with explicit values 0 to 3, so each name keeps its number if members are reordered.
 */
namespace CyriLia.Framework.Components.Purchase
{
    public enum Store
    {
        WindowsPhoneStore = 0,
        WindowsStore = 1,
        IOSStore = 2,
        AndroidStore = 3,
    }
    
}
