/*
 * The two authentication option kinds: systems and levels.
 */
namespace CyriLia.Framework.Notification
{
    public enum AuthOptionType
    {
        Systems,
        Levels
    }
}
