/*
 * Lists two visibility levels; Public comes first, so it has the value 0.
 */
namespace CyriLia.Framework.Manager.Tasks
{
    public enum VisibilityType
    {
        Public, Private
    }
}
