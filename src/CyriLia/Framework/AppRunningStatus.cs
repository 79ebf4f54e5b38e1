/*
 * Lists the two app states: in the background or running.
 */
namespace CyriLia.Framework
{
    public enum AppRunningStatus
    {
        Background, 
        Running,   
    }
}
