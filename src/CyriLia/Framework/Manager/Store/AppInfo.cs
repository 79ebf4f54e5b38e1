/*
 * Declares an empty AppInfo class with only a parameterless constructor.
 */
namespace CyriLia.Framework.Manager.Store
{
    public class AppInfo
    {
        public AppInfo()
        {

        }
        
    }
}
